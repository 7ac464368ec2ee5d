namespace Welletec.Cloud.Abstractions
{
    /// <summary>User preferences: <c>GET {nab}/preferences</c> and <c>PUT {nab}/preferences</c>.</summary>
    public class UserPreferencesAPI : NabClientBase, IUserPreferencesServices
    {
        private string _baseUrl;

        public override string BaseUrl => _baseUrl ?? base.BaseUrl;

        /// <summary>Fixes the base URL to the one the loaded network configuration names.</summary>
        public void Init()
        {
            _baseUrl = Context?.NetworkConfig?.Carriers?.NabUrl;
        }

        public async Task<UserPreferences> GetUserPreferencesAsync(CancellationToken cancellationToken) =>
            await GetAsync<UserPreferences>("preferences", cancellationToken).ConfigureAwait(false) ?? new UserPreferences();

        public Task UpdateUserPreferencesAsync(UserPreferences userPreferences, CancellationToken cancellationToken) =>
            PutAsync<UserPreferences>("preferences", userPreferences, cancellationToken);
    }
}
