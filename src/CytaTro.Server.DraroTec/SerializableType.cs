using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    [DataContract]
    public class SerializableType
    {
        [XmlIgnore] // type property will not be serialized
        public Type type;

        [XmlText] // type will be serialized as text
        public string TypeString
        {
            get => type?.FullName;

            set
            {
                if (value == null)
                {
                    type = null;
                }
                else
                {
                    type = Type.GetType(value) ?? AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(value)).FirstOrDefault(found => found != null);
                }
            }
        }

        public SerializableType()
        {
            type = null;
        }

        public SerializableType(Type t)
        {
            type = t;
        }
        public static implicit operator Type(SerializableType stype)
        {
            return stype.type;
        }
        public static implicit operator SerializableType(Type t)
        {
            return new SerializableType(t);
        }

        public static bool operator ==(SerializableType a, SerializableType b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.type == b.type;
        }
        public static bool operator !=(SerializableType a, SerializableType b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return type == null ? 0 : type.GetHashCode();
        }

        public override bool Equals(object other)
        {
            // If parameter is null return false.
            if (other == null)
            {
                return false;
            }

            // If parameter cannot be cast to SerializableType return false.
            SerializableType p = other as SerializableType;
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return type == p.type;
        }

        public bool Equals(SerializableType p)
        {
            // If parameter is null return false:
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return type == p.type;
        }
    }
}
