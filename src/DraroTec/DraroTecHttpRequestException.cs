using System.Net;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// An HTTP-specific exception thrown during the execution of a Client request.
    /// </summary>
    public sealed class DraroTecHttpRequestException : System.Net.Http.HttpRequestException
    {
        /// <summary>
        /// Gets the status code returned from the server.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        public string Reason { get; }

        /// <summary>
        /// More detailed error information regarding the exception.
        /// This string is NOT re-parsed to reconstruct an exception because this information is usually specific to a piece of data that the receiving
        /// side does not have enough context to handled. This is strictly informational to be reported to the caller.
        /// </summary>
        public string ErrorDetails { get; }

        /// <summary>
        /// Initializes a new instance of the System.Net.Http.HttpRequestException class with a specified message
        /// that was specifically reported by the remote server upon an HTTP failure.
        /// </summary>
        /// <param name="statusCode">The status code of the failure reported by the remote server.</param>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="errorDetails">More detailed error information.</param>
        public DraroTecHttpRequestException(HttpStatusCode statusCode, string message, string errorDetails)
            : base((int)statusCode + " - " + statusCode, null)
        {
            StatusCode = statusCode;
            Reason = message;
            ErrorDetails = errorDetails;
        }
    }
}
