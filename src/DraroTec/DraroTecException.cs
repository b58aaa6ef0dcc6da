/*
 * An exception whose stack trace can be supplied as text. This lets a trace carried by
 * SerializableException be shown again after rebuilding. StackTrace prefers the stored text over
 * the runtime trace.
 */
using CytaTro.Utils;

using System;

namespace CytaTro.Server.DraroTec
{
    public class DraroTecException : Exception
    {
        private string _stackTrace;

        public DraroTecException()
        {
        }

        public DraroTecException(string message)
            : base(message)
        {
        }

        public DraroTecException(string message, DraroTecException inner)
            : base(message, inner)
        {
        }

        public DraroTecException(string message, DraroTecException inner, string stackTrace)
            : base(message, inner)
        {
            _stackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get
            {
                // Unless the stored text is non-blank, this falls back to the runtime trace, which
                // is null for an exception never thrown.
                if (_stackTrace.IsNullOrWhiteSpace())
                {
                    return base.StackTrace;
                }
                else
                {
                    return _stackTrace;
                }
            }
        }

        public void SetStackTrace(string trace)
        {
            _stackTrace = trace;
        }
    }
}
