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

            [JsonProperty("totalUsage")]
            public long TotalUsage { get; set; }

            [JsonProperty("isBacktrackEnabled")]
            public bool IsBacktrackEnabled { get; set; }

            [JsonProperty("attributes")]
            public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

            /// <summary>The client attributes the repository was created with (see RepositoryRecord.GetDvAttributes).</summary>
            [JsonIgnore]
            public string DeviceType => Attributes?.GetValueOrDefault("deviceType");

            [JsonIgnore]
            public string Platform => Attributes?.GetValueOrDefault("platform");
        }
    }
}
