/*
 * Caches one XmlSerializer per type in a static thread-safe dictionary, building each on first
 * request with string[] registered as an extra known type; entries are never removed.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    public static class SerializerFactory
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static XmlSerializer Create(Type type)
        {
            if (_serializers.ContainsKey(type))
            {
                return _serializers[type];
            }

            // Rechecked under the lock so two threads missing the cache together still construct
            // only one serializer for a type.
            lock (_serializers)
            {
                if (_serializers.ContainsKey(type))
                {
                    return _serializers[type];
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(type, new Type[] { typeof(string[]) });
                    _serializers.TryAdd(type, serializer);
                    return serializer;
                }
            }
        }
    }
}
