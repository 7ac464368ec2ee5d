using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Members and invitations: <c>GET {nab}/invites</c>, <c>GET {nab}/invites/wireless-members</c>,
    /// <c>POST {nab}/invites</c>, <c>POST {nab}/invites/{userId}/resend</c>, <c>DELETE {nab}/invites/{userId}</c>,
    /// <c>DELETE {nab}/members/{userId}</c>, <c>GET|PUT {nab}/nickname</c>. Commands answer false when the service refuses.
    /// </summary>
    public class InviteAPI : NabClientBase, IInviteService
    {
        public Task<UsersInfo> GetInviteSummaryAsync(CancellationToken cancellationToken) =>
            GetAsync<UsersInfo>("invites", cancellationToken);

        public Task<List<User>> GetWirelessMembersAsync(CancellationToken cancellationToken) =>
            GetAsync<List<User>>("invites/wireless-members", cancellationToken);

        public Task<bool> SendInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken) =>
            CommandAsync(() => PostAsync<object>("invites", new InviteRequest(accountType, userId, displayName), cancellationToken));

        public Task<bool> ResendInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken) =>
            CommandAsync(() => PostAsync<object>($"invites/{Uri.EscapeDataString(userId)}/resend", new InviteRequest(accountType, userId, displayName), cancellationToken));

        public Task<bool> CancelInviteAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken) =>
            CommandAsync(() => DeleteAsync<object>($"invites/{Uri.EscapeDataString(userId)}?accountType={accountType}", cancellationToken));

        public Task<bool> RemoveUserAsync(AccountType accountType, string userId, string displayName, CancellationToken cancellationToken) =>
            CommandAsync(() => DeleteAsync<object>($"members/{Uri.EscapeDataString(userId)}?accountType={accountType}", cancellationToken));

        public async Task<string> GetNicknameAsync(CancellationToken cancellationToken) =>
            (await GetAsync<NicknameBody>("nickname", cancellationToken).ConfigureAwait(false))?.Nickname;

        public Task<bool> UpdateOwnerNickNameAsync(AccountType accountType, string userId, string nickName, CancellationToken cancellationToken) =>
            CommandAsync(() => PutAsync<object>("nickname", new NicknameBody { AccountType = accountType, UserId = userId, Nickname = nickName }, cancellationToken));

        private async Task<bool> CommandAsync(Func<Task<object>> send)
        {
            try
            {
                await send().ConfigureAwait(false);
                return true;
            }
            catch (ServiceException e) when (e.ServiceError.Code >= 400 && e.ServiceError.Code < 500 && e.ServiceError.Code != 401)
            {
                this.Log().Warn(e, "The invite service refused the request.");
                return false;
            }
        }

        private class InviteRequest
        {
            public InviteRequest(AccountType accountType, string userId, string displayName)
            {
                AccountType = accountType;
                UserId = userId;
                DisplayName = displayName;
            }

            [JsonConverter(typeof(StringEnumConverter))]
            public AccountType AccountType { get; }
            public string UserId { get; }
            public string DisplayName { get; }
        }

        private class NicknameBody
        {
            [JsonConverter(typeof(StringEnumConverter))]
            public AccountType AccountType { get; set; }
            public string UserId { get; set; }
            public string Nickname { get; set; }
        }
    }
}
