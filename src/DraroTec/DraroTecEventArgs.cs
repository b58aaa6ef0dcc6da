using System;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Provides data for events raised while a DraroTec request is processed.
    /// </summary>
    public class DraroTecEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DraroTecEventArgs class with the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public DraroTecEventArgs(DraroTecRequest request)
        {
            Request = request;
        }

        /// <summary>
        /// Initializes a new instance of the DraroTecEventArgs class with the specified response.
        /// </summary>
        /// <param name="response">The response.</param>
        public DraroTecEventArgs(DraroTecResponse response)
        {
            Response = response;
        }

        /// <summary>
        /// Initializes a new instance of the DraroTecEventArgs class with the specified request and response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        public DraroTecEventArgs(DraroTecRequest request, DraroTecResponse response)
        {
            Request = request;
            Response = response;
        }

        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>The request.</value>
        public DraroTecRequest Request { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public DraroTecResponse Response { get; set; }

        /// <summary>
        /// Gets or sets the local execution result.
        /// </summary>
        /// <value>
        /// The local execution result.
        /// </value>
        public string LocalExecutionResult { get; set; }
    }
}
