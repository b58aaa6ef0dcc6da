using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CytaTro.Server.DraroTec;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class SerializationTests
    {
        public class Holder
        {
            public SerializableDictionary<string, int> Counts { get; set; }

            public SerializableType Kind { get; set; }
        }

        [Fact]
        public void DictionaryAndTypeGoToXmlAndBack()
        {
            XmlSerializer serializer = SerializerFactory.Create(typeof(Holder));
            Assert.Same(serializer, SerializerFactory.Create(typeof(Holder)));
            var holder = new Holder
            {
                Counts = new SerializableDictionary<string, int>(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }),
                Kind = typeof(Guid),
            };
            var writer = new StringWriter();
            serializer.Serialize(writer, holder);

            var read = (Holder)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(holder.Counts, read.Counts);
            Assert.Equal(typeof(Guid), (Type)read.Kind);
            Assert.True(read.Kind == holder.Kind);

            writer = new StringWriter();
            serializer.Serialize(writer, new Holder { Kind = typeof(Holder) });
            Assert.Equal(typeof(Holder), (Type)((Holder)serializer.Deserialize(new StringReader(writer.ToString()))).Kind);
        }

        [Fact]
        public async System.Threading.Tasks.Task JsonContentIsAUtf8JsonBody()
        {
            var content = new JsonContent(new { Name = "ä", Count = 2 });

            Assert.Equal("application/json", content.Headers.ContentType.MediaType);
            Assert.Equal("utf-8", content.Headers.ContentType.CharSet);
            Assert.Equal("{\"Name\":\"ä\",\"Count\":2}", await content.ReadAsStringAsync());
        }
    }
}
