/*
 * Describes how a DraroTec instance is hosted: mode, protocol and object id, defaulting to
 * self-hosted HTTP with an empty id.
 */
namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// This class represents the hosting configuration for a DraroTec instance.
    /// </summary>
    public class DraroTecHostingConfig
    {
        public BradeVanServiceHostingMode Mode { get; set; }

        public BradeVanServiceHostingProtocol Protocol { get; set; }

        public string DraroTecObjectID { get; set; }

        public DraroTecHostingConfig()
        {
            Mode = BradeVanServiceHostingMode.SelfHosted;
            Protocol = BradeVanServiceHostingProtocol.Http;
            DraroTecObjectID = string.Empty;
        }

        public string GetProtocol()
        {
            // Every protocol value other than Http, even one outside the declared names, yields
            // "https".
            if (Protocol == BradeVanServiceHostingProtocol.Http)
                return "http";
            return "https";
        }

        public override string ToString()
        {
            // Leaves the object id out of the text.
            return string.Format("Mode: {0}, Protocol: {1}", Mode, Protocol);
        }
    }
}
