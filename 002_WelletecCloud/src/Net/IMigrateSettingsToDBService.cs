namespace Welletec.Cloud.Net
{
    /// <summary>
    /// Moves sign-in and user settings from older stores into the user's settings database.
    /// </summary>
    public interface IMigrateSettingsToDBService
    {
        Task MigrateLoginSettings(string jsonUserId);

        Task MigrateLoginSettingsFromSyncDB(string jsonUserId);

        Task MigrateUserSettings(string vzUserId, string userId);

        Task MigrateUserDbSettings(string userId);
    }
}
