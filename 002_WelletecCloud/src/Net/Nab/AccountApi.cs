using System.Net.Http;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;

namespace Welletec.Cloud.Net.Nab
{
    /// <summary>Account service: <c>GET {nab}/tokens</c>, <c>GET {nab}/account/properties</c>, <c>DELETE {nab}/account</c>.</summary>
    public class AccountApi : NabClientBase, IAccountApi
    {
        /// <summary>Account tokens are asked for with the vault access token of the session.</summary>
        public Task<NabTokens> GetTokensAsync(CancellationToken cancellationToken) =>
            SendAsync<NabTokens>(HttpMethod.Get, "tokens", null, cancellationToken, Context?.AuthenticationDetails?.DvToken);

        public Task<AccountProperties> GetAccountPropertiesAsync(CancellationToken cancellationToken) =>
            GetAsync<AccountProperties>("account/properties", cancellationToken);

        public async Task<bool> DeleteAccountAsync(CancellationToken cancellationToken)
        {
            await DeleteAsync<object>("account", cancellationToken).ConfigureAwait(false);
            return true;
        }
    }
}
