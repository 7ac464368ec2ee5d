using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The tables of a user's settings database (<c>&lt;userId&gt;-settings.db</c>).
    /// </summary>
    public class SettingsDbProvider
    {
        public DbTable<UserSettingsRecord> UserSettings { get; }

        public DbTable<LoginRecord> LoginSettings { get; }

        public SettingsDbProvider(Database database)
        {
            UserSettings = new DbTable<UserSettingsRecord>(database.Connection);
            LoginSettings = new DbTable<LoginRecord>(database.Connection);
        }

        public void Initialize()
        {
            UserSettings.Initialize().Wait();
            LoginSettings.Initialize().Wait();
        }
    }
}
