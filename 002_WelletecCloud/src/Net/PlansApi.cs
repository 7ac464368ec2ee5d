using System.Net;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// Plans service: <c>GET {nab}/plans</c>, <c>GET {nab}/plans/archived</c>, <c>POST {nab}/plans</c> (set a plan),
    /// <c>PUT {nab}/plans</c> (change or leave a plan). A plan that needs payment is refused with 402 (unpaid): false.
    /// </summary>
    public class PlansApi : NabClientBase, IPlansApi
    {
        public Task<AccountResponse> GetAccountResponseAsync(CancellationToken cancellationToken) =>
            GetAsync<AccountResponse>("plans", cancellationToken);

        public Task<AccountResponse> GetArchivedAccountDetails(CancellationToken cancellationToken) =>
            GetAsync<AccountResponse>("plans/archived", cancellationToken);

        public Task<bool> SetPlanAsync(string planCode, CancellationToken cancellationToken) =>
            ChangePlanAsync(() => PostAsync<AccountResponse.ResponseStatus>("plans", new { planCode }, cancellationToken));

        public Task<bool> ModifyPlanAsync(ModifyAccountRequest request, CancellationToken cancellationToken) =>
            ChangePlanAsync(() => PutAsync<AccountResponse.ResponseStatus>("plans", request, cancellationToken));

        private async Task<bool> ChangePlanAsync(Func<Task<AccountResponse.ResponseStatus>> send)
        {
            try
            {
                return (await send().ConfigureAwait(false))?.IsSuccessful == true;
            }
            catch (ServiceException e) when (e.ServiceError.Code == (int)HttpStatusCode.PaymentRequired)
            {
                this.Log().Info("The plan needs payment; it was not set.");
                return false;
            }
        }
    }
}
