using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Credentials handed to the web dashboard.</summary>
    public class PwaAuthentication
    {
        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("lcid")]
        public string Lcid { get; set; }

        [JsonProperty("nabToken")]
        public string NabToken { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userIdType")]
        public string UserIdType { get; set; }

        [JsonProperty("headers")]
        public PwaAuthenticationHeaders Headers { get; set; }

        public class PwaAuthenticationHeaders
        {
            [JsonProperty("X-Application-Identifier")]
            public string ApplicationIdentifier { get; set; }

            [JsonProperty("X-Client-Identifier")]
            public string ClientIdentifier { get; set; }

            [JsonProperty("X-Client-Platform")]
            public string ClientPlatform { get; set; }
        }
    }
}
