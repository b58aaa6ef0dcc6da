using System.Collections.Generic;
using CytaTro.Utils;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// This class represents a single response for a single service within DraroTec.
    /// </summary>
    public class DraroTecSingleResponse
    {
        private const string SERVER_VERSION = "ServerVersion";

        /// <summary>
        /// Gets or sets a unique identifier that corresponds to a DraroTecResquest.RequestID.
        /// </summary>      
        public System.Guid RequestID { get; set; }

        /// <summary>
        /// Gets or sets the overall state of the request. See ResponseStates.
        /// </summary>  
        public ResponseStates ResponseState { get; set; }

        /// <summary>
        /// Gets or sets the error info. This info is set if the remote invocation succeeded but the response is a failure.
        /// </summary> 
        public SerializableException ResponseErrorInfo { get; set; }

        /// <summary>
        /// Gets or sets the error text. This is set if the remote invocation failed pre- or post-handler execution.
        /// </summary> 
        public string ResponseErrorText { get; set; }

        /// <summary>
        /// Gets or sets a list of warnings related to the response.
        /// </summary> 
        public List<string> ResponseWarningsList { get; set; }

        /// <summary>
        /// The actual RUDataset that represents the response data.
        /// </summary>
        public RUDataSet ResponseData { get; set; }

        /// <summary>
        /// Intiailzes a new instance of the <see cref="DraroTecSingleResponse"/> class.
        /// </summary>
        public DraroTecSingleResponse() : this(System.Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroTecSingleResponse"/> class.
        /// </summary>
        /// <param name="requestID">The request ID.</param>
        public DraroTecSingleResponse(System.Guid requestID)
        {
            RequestID = requestID;
            ResponseState = ResponseStates.State_Uninitialized;
            ResponseErrorInfo = null;
            ResponseWarningsList = new List<string>();
        }

        /// <summary>
        /// Deserialize an XML string into a DraroTecSingleResponse instance.
        /// </summary>
        /// <param name="xml">The serialized XML response.</param>
        /// <returns>A new single response instance.</returns>
        public static DraroTecSingleResponse FromXml(string xml)
        {
            DraroTecSingleResponse singleResponse = SharedUtils.Deserialize<DraroTecSingleResponse>(xml);
            singleResponse.ResponseData?.FixReferences();
            return singleResponse;
        }

        /// <summary>
        /// Serialize this single response instance into an XML document.
        /// </summary>
        /// <returns>The serialized XML string.</returns>
        public string ToXml()
        {
            return SharedUtils.Serialize(this);
        }
    }
}
