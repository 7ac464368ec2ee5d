using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Message sent by the web dashboard; a body with a url is read as <see cref="UrlPwaRequestBody"/>.</summary>
    public class PwaRequest
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PwaRequestType Type { get; set; }

        [JsonIgnore]
        public object Body { get; set; }

        [JsonProperty("body")]
        private JToken RawBody
        {
            get => Body == null ? null : JToken.FromObject(Body);
            set => Body = value is JObject o && o["url"] != null ? o.ToObject<UrlPwaRequestBody>() : value;
        }
    }
}
