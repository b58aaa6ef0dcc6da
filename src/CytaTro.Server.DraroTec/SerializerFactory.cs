using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    public static class SerializerFactory
    {
        private static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

        public static XmlSerializer Create(Type type)
        {
            if (_serializers.ContainsKey(type))
            {
                return _serializers[type];
            }

            lock (((System.Collections.IDictionary)_serializers).SyncRoot)
            {
                if (_serializers.ContainsKey(type))
                {
                    return _serializers[type];
                }
                else
                {
                    XmlSerializer tempSerializer = null;
                    tempSerializer = new XmlSerializer(type, new Type[] { typeof(string[]) });
                    _serializers.Add(type, tempSerializer);
                    return tempSerializer;
                }
            }
        }
    }
}
