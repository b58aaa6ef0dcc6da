using System.IO;
using System.Reflection;
using CytaTro.Server.DraroTec;

namespace CytaTro.Utils
{
    public static class SharedUtils
    {
        public static string Serialize<T>(T value)
        {
            using var writer = new StringWriter();
            SerializerFactory.Create(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            using var reader = new StringReader(xml);
            return (T)SerializerFactory.Create(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Sets each property marked with [OverwriteValue] to the attribute's value.
        /// </summary>
        public static void OverwriteSensitiveProperties(object value)
        {
            foreach (PropertyInfo property in value.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute<OverwriteValueAttribute>();
                if (attribute != null)
                {
                    property.SetValue(value, attribute.Value);
                }
            }
        }
    }
}
