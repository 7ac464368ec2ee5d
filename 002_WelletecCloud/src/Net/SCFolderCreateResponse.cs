using Newtonsoft.Json;

namespace Welletec.Cloud.Net
{
    /// <summary>Answer of the vault when a folder is created or its attributes set.</summary>
    public class SCFolderCreateResponse
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("repositoryETag")]
        public string RepositoryETag { get; set; }
    }
}
