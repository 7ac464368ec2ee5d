using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Contact e-mail capture: <c>POST {nab}/email/validate</c> checks the address and, when free, records it as the account's contact e-mail.</summary>
    public class CaptureEmailAPI : NabClientBase, ICaptureEmailService
    {
        public async Task<APIConstants.ApiResult> ValidateEmailAsync(string email, CancellationToken cancellationToken) =>
            (await PostAsync<ValidateResult>("email/validate", new { email }, cancellationToken).ConfigureAwait(false)).Result;

        private class ValidateResult
        {
            [JsonProperty("result")]
            [JsonConverter(typeof(StringEnumConverter))]
            public APIConstants.ApiResult Result { get; set; }
        }
    }
}
