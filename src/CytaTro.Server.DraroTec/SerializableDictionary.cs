/*
 * Lets a generic dictionary round-trip through XmlSerializer by writing each entry as an item
 * element holding a key element and a value element, each filled by an XmlSerializer that
 * SerializerFactory returns for the key or value type. WriteXml writes entries inside the wrapper
 * element opened around it. ReadXml consumes that wrapper itself, reads items until the wrapper's
 * end tag, and adds each one. Both methods must keep the same element names and order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary() { }

        public SerializableDictionary(Dictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public override string ToString()
        {
            // Pairs are joined with no separator, so {1:"a", 2:null} gives "[1] = [a][2] = []",
            // with a null value shown as empty brackets.
            string result = "";
            foreach (TKey key in base.Keys)
            {
                result += "[" + key + "] = [" + (this[key] == null ? "" : this[key].ToString()) + "]";
            }

            return result;
        }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = SerializerFactory.Create(typeof(TKey));
            XmlSerializer valueSerializer = SerializerFactory.Create(typeof(TValue));

            // The flag must be read before Read() moves past the start tag; an empty wrapper such
            // as <dictionary/> has no end tag, so reading on would fail.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so input that repeats a key aborts the read
                // part-way.
                this.Add(key, value);

                reader.ReadEndElement();
                // This skips whitespace between items, so the loop test sees either the next item
                // start tag or the wrapper's end tag.
                reader.MoveToContent();
            }

            // This consumes the wrapper's end tag, leaving the reader after this element as the
            // caller expects.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = SerializerFactory.Create(typeof(TKey));
            XmlSerializer valueSerializer = SerializerFactory.Create(typeof(TValue));

            foreach (TKey key in base.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
