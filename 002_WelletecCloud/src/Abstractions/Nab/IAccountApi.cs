namespace Welletec.Cloud.Abstractions.Nab
{
    public interface IAccountApi
    {
        Task<NabTokens> GetTokensAsync(CancellationToken cancellationToken);

        Task<AccountProperties> GetAccountPropertiesAsync(CancellationToken cancellationToken);

        Task<bool> DeleteAccountAsync(CancellationToken cancellationToken);
    }
}
