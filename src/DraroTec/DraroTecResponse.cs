using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CytaTro.Utils;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// This class represents the response from DraroTec.
    /// </summary>
    public class DraroTecResponse
    {
        /// <summary>
        /// Gets or sets a unique identifier that corresponds to a DraroTecResquest.RequestID.
        /// </summary>        
        public Guid RequestID { get; set; }

        /// <summary>
        /// Echo request object. Use only in self-hosted Function mode.
        /// This will make the response object very large. Be sure to remove prior to logging the response.
        /// </summary>     
        public DraroTecRequest Request { get; set; }

        /// <summary>
        /// Gets or sets a list of response objects responses containing the per-service management requests.
        /// </summary> 
        public List<DraroTecSingleResponse> ServiceResponses { get; set; }

        /// <summary>
        /// Gets or sets a list of response objects containing the per-service management service exceptions.
        /// </summary> 
        public List<DraroTecSingleResponse> ServiceExceptions { get; set; }

        /// <summary>
        /// Gets or sets a list of warnings related to the response.
        /// </summary> 
        public List<string> ResponseWarningsList { get; set; }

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
        /// The Capabilities of the Server.
        /// </summary>
        public HashSet<string> Capabilities { get; set; }

        /// <summary>
        /// Gets or sets a the version of the DraroTec where the response originated.
        /// </summary>
        public string ServerVersion { get; set; }

        /// <summary>
        /// Gets or sets the expiration. This Response is meant to be a cached value for a limited time and
        /// it is up to the client to respect this value.
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// Server assembly contract version that processed this response.
        /// </summary>
        public int ContractVersion { get; set; }


        /// <summary>
        /// Intiailzes a new instance of the <see cref="DraroTecResponse"/> class.
        /// </summary>
        public DraroTecResponse() : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroTecResponse"/> class.
        /// </summary>
        /// <param name="requestID">The request ID.</param>
        public DraroTecResponse(Guid requestID)
        {
            RequestID = requestID;
            ServiceResponses = new List<DraroTecSingleResponse>();
            ServiceExceptions = new List<DraroTecSingleResponse>();
            ResponseWarningsList = new List<string>();
            Capabilities = new HashSet<string>();
        }

        /// <summary>
        /// Deserialize an XML string into a DraroTecResponse instance.
        /// </summary>
        /// <param name="xml">The serialized XML response.</param>
        /// <returns>A new response instance.</returns>
        public static DraroTecResponse FromXml(string xml)
        {
            var response = SharedUtils.Deserialize<DraroTecResponse>(xml);

            foreach (var responseData in response.ServiceResponses)
            {
                responseData.ResponseData?.FixReferences();
            }

            foreach (var responseData in response.ServiceExceptions)
            {
                responseData.ResponseData?.FixReferences();
            }

            return response;
        }

        /// <summary>
        /// Serialize this response instance into an XML document.
        /// </summary>
        /// <returns>The serialized XML string.</returns>
        public string ToXml()
        {
            return SharedUtils.Serialize(this);
        }
    }
}
