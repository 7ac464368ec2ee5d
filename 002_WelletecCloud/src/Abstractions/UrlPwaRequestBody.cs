using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Body of a dashboard message that carries a URL.</summary>
    public class UrlPwaRequestBody
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
