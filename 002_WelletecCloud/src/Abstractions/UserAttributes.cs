using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    public class UserAttributes
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("displayNameAlias")]
        public string DisplayNameAlias { get; set; }
    }
}
