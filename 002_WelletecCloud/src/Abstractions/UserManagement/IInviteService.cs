namespace Welletec.Cloud.Abstractions.UserManagement
{
    public interface IInviteService
    {
        Task<UsersInfo> GetInviteSummaryAsync(CancellationToken cancellationToken);

        Task<List<User>> GetWirelessMembersAsync(CancellationToken cancellationToken);

        Task<bool> SendInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken);

        Task<bool> ResendInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken);

        Task<bool> CancelInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken);

        Task<bool> RemoveUserAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken);

        Task<string> GetNicknameAsync(CancellationToken cancellationToken);

        Task<bool> UpdateOwnerNickNameAsync(AccountType accountType, string userId, string nickName, CancellationToken cancellationToken);
    }
}
