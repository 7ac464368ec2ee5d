using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Tokens answered by the account service.</summary>
    public class NabTokens
    {
        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("nabToken")]
        public string NabToken { get; set; }

        [JsonProperty("dvToken")]
        public string DvToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("locationUri")]
        public string LocationUri { get; set; }
    }
}
