using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net
{
    /// <summary>Message sent to the web dashboard.</summary>
    public class PwaResponse<T>
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PwaResponseType Type { get; set; }

        [JsonProperty("body")]
        public T Body { get; set; }
    }
}
