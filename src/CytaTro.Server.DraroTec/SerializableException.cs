/*
 * Copies an exception's type name, message, stack trace and inner chain into plain data-contract
 * properties so they can cross a serialization boundary, then rebuilds them as a
 * DraroTecException. FromException recurses down the whole inner chain. ToException restores only
 * the first inner level. The original exception type survives only as a name string.
 */
using System;
using System.Runtime.Serialization;

namespace CytaTro.Server.DraroTec
{
    [DataContract]
    public class SerializableException
    {
        [DataMember]
        public string OriginalExceptionTypeName { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public SerializableException InnerException { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        public SerializableException()
            : this(String.Empty, null)
        {
        }

        public SerializableException(string message)
            : this(message, null)
        {
        }

        public SerializableException(string message, SerializableException inner)
        {
            // Constructors record this class's own name; only FromException stores the real source
            // type.
            this.OriginalExceptionTypeName = typeof(SerializableException).FullName;
            this.Message = message;
            this.InnerException = inner;
        }

        public override string ToString()
        {
            return $"{OriginalExceptionTypeName}: {Message}\nInnerException: {InnerException?.ToString()}\nStackTrace: {StackTrace}\n";
        }

        public static SerializableException FromException(Exception exc)
        {
            if (exc == null)
            {
                // Returning null here ends the recursion, so the deepest copied exception gets a
                // null InnerException.
                return null;
            }

            var serializableException = new SerializableException();
            serializableException.OriginalExceptionTypeName = exc.GetType().FullName;
            serializableException.Message = exc.Message;
            serializableException.InnerException = FromException(exc.InnerException);
            serializableException.StackTrace = exc.StackTrace;

            return serializableException;
        }

        public DraroTecException ToException()
        {
            DraroTecException innerException = null;

            if (this.InnerException != null)
            {
                // The inner's own inner exception and its type name are dropped, so a three-level
                // chain comes back as two levels.
                innerException = new DraroTecException(this.InnerException.Message, null, this.InnerException.StackTrace);
            }
            return new DraroTecException(this.Message, innerException, this.StackTrace);
        }
    }
}
