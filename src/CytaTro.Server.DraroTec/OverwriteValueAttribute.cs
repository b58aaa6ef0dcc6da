using System;

namespace CytaTro.Server.DraroTec
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OverwriteValueAttribute : System.Attribute
    {
        public OverwriteValueAttribute(object Value)
        {
            this.Value = Value;
        }

        public object Value { get; set; }
    }
}
