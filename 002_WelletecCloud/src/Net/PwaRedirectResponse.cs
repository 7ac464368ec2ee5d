using Newtonsoft.Json;

namespace Welletec.Cloud.Net
{
    /// <summary>Answer to the dashboard's redirect request: the URL after following redirects.</summary>
    public class PwaRedirectResponse
    {
        [JsonProperty("originalUrl")]
        public string OriginalUrl { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
