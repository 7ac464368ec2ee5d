using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Account properties answered by the account service.</summary>
    public class AccountProperties
    {
        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("betaFeature")]
        public string BetaFeature { get; set; }

        [JsonProperty("apmAuthToken")]
        public string ApmAuthToken { get; set; }
    }
}
