using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Repositories (devices) listed by the vault.</summary>
    public class Servers
    {
        [JsonProperty("repositories")]
        public List<Repository> Repositories { get; set; } = new List<Repository>();

        public class Repository
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("displayName")]
            public string DisplayName { get; set; }

            [JsonProperty("eTag")]
            public string ETag { get; set; }

            [JsonProperty("attributes")]
            public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

            [JsonProperty("totalUsage")]
            public long TotalUsage { get; set; }

            [JsonProperty("isBacktrackEnabled")]
            public bool IsBacktrackEnabled { get; set; }

            [JsonIgnore]
            public string DeviceType => Attributes != null && Attributes.TryGetValue("deviceType", out var value) ? value : null;

            [JsonIgnore]
            public string Platform => Attributes != null && Attributes.TryGetValue("platform", out var value) ? value : null;
        }
    }
}
