using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace CytaTro.Server.DraroTec
{
    public class JsonContent : StringContent
    {
        public JsonContent(object data) :
            base(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
        { }

        public JsonContent(object data, JsonSerializerSettings options) :
            base(JsonConvert.SerializeObject(data, options), Encoding.UTF8, "application/json")
        { }
    }
}
