using System.Net.Http;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;

namespace Welletec.Cloud.Net.Nab
{
    /// <summary>Account service: <c>GET {nab}/tokens</c>, <c>GET {nab}/account/properties</c>, <c>DELETE {nab}/account</c>.</summary>
    public class AccountApi : NabClientBase, IAccountApi
    {
        /// <summary>
        /// Account tokens are asked for with the vault access token of the session; without one, an access token is
        /// first got from the token service with the refresh token.
        /// </summary>
        public async Task<NabTokens> GetTokensAsync(CancellationToken cancellationToken)
        {
            var context = Context;
            var details = context?.AuthenticationDetails;
            var accessToken = context?.AuthenticatedSession?.AuthenticationToken ?? details?.DvToken;
            if (string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(details?.RefreshToken))
            {
                var session = await AtpOAuthClient.RequestTokenAsync(context.NetworkConfig.Carriers.AtpUrl, details.UserId,
                    details.RefreshToken, ClientInfo.Instance.DefaultRequestHeaders, cancellationToken).ConfigureAwait(false);
                accessToken = session?.access_token;
                details.DvToken = accessToken;
            }

            return await SendAsync<NabTokens>(HttpMethod.Get, "tokens", null, cancellationToken, accessToken).ConfigureAwait(false);
        }

        public Task<AccountProperties> GetAccountPropertiesAsync(CancellationToken cancellationToken) =>
            GetAsync<AccountProperties>("account/properties", cancellationToken);

        public async Task<bool> DeleteAccountAsync(CancellationToken cancellationToken)
        {
            await DeleteAsync<object>("account", cancellationToken).ConfigureAwait(false);
            return true;
        }
    }
}
