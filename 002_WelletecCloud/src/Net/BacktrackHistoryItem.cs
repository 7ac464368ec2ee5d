using Newtonsoft.Json;

namespace Welletec.Cloud.Net
{
    /// <summary>The last backtrack of a repository: when it ran and the date it restored to.</summary>
    public class BacktrackHistoryItem
    {
        [JsonProperty("repositoryName")]
        public string RepositoryName { get; set; }

        [JsonProperty("backtrackTime")]
        public DateTime? BacktrackTime { get; set; }

        [JsonProperty("restoreToTime")]
        public DateTime? RestoreToTime { get; set; }
    }
}
