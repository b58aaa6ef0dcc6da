using System;

namespace CytaTro.Server.DraroTec
{
    public class DocStoreException : Exception
    {
        
        /// <summary>
        /// Message that is not an invalid operation, but requires the UI to pop up an "Information" dialog.
        /// </summary>
        public bool IsInformation { get; set; }

        /// <summary>
        /// Describes which type of action caused the exception.
        /// </summary>
        public DocStoreAction.Action Action { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocStoreException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DocStoreException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocStoreException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="isInformation">Was this exception thrown with an intent to show an Information dialog (true) or an Error dialog (false)</param>
        public DocStoreException(string message, bool isInformation) : base(message)
        {
            IsInformation = isInformation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocStoreException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="isInformation">Was this exception thrown with an intent to show an Information dialog (true) or an Error dialog (false)</param>
        /// <param name="innerException">The inner exception.</param>
        public DocStoreException(string message, bool isInformation, Exception innerException) : base(message,
            innerException)
        {
            IsInformation = isInformation;
        }
    }
}
