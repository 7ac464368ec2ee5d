using Newtonsoft.Json;

namespace Welletec.Cloud.Net.Http.Network
{
    /// <summary>The desktop update manifest: latest version, its installer and the lowest version still allowed.</summary>
    public class ApplicationUpdate
    {
        [JsonProperty("updateVersion")]
        public string UpdateVersion { get; set; }

        [JsonProperty("latestMandatoryVersion")]
        public string LatestMandatoryVersion { get; set; }

        [JsonProperty("updateUrl")]
        public string UpdateUrl { get; set; }

        [JsonProperty("isMandatory")]
        public bool IsMandatory { get; set; }
    }
}
