using System.Net.Http;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Represents some static configuration parameters.
    /// </summary>
    public class DraroTecConfigConstants
    {
        /// <summary>
        /// The name of the 'DraroTec' config 'application'
        /// </summary>
        public const string DRAROTEC_CONFIG_APPLICATION = "DraroTec";
    }

}
