namespace Welletec.Cloud.Abstractions
{
    public interface IUserPreferencesServices
    {
        void Init();

        Task<UserPreferences> GetUserPreferencesAsync(CancellationToken cancellationToken);

        Task UpdateUserPreferencesAsync(UserPreferences userPreferences, CancellationToken cancellationToken);
    }
}
