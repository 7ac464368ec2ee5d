namespace Welletec.Cloud.Abstractions
{
    public interface IPlansApi
    {
        Task<AccountResponse> GetAccountResponseAsync(CancellationToken cancellationToken);

        Task<AccountResponse> GetArchivedAccountDetails(CancellationToken cancellationToken);

        Task<bool> SetPlanAsync(string planCode, CancellationToken cancellationToken);

        Task<bool> ModifyPlanAsync(ModifyAccountRequest request, CancellationToken cancellationToken);
    }
}
