using Newtonsoft.Json;

namespace Welletec.Cloud.Net
{
    /// <summary>Answer of the vault when a repository (device) is created.</summary>
    public class RepositoryResponse
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("repositoryETag")]
        public string RepositoryETag { get; set; }
    }
}
