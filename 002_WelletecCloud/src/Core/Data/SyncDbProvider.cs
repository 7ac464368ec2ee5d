using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Core.Data
{
    /// <summary>
    /// The tables of the per-user sync database. Does not own the <see cref="Database"/>.
    /// </summary>
    public class SyncDbProvider : IDisposable, IEnableLogger
    {
        public DbTable<SyncRootRecord> SyncRootCache { get; }

        public DbTable<CloudEngineRecord> CloudEngineTable { get; }

        public DbTable<FinalizedRecord> FinalizedTable { get; }

        public DbTable<FinalizableRecord> FinalizablesTable { get; }

        public DbTable<UploadFailedItem> UploadFailedTable { get; }

        public DbVersionTable DbVersionTable { get; }

        /// <summary>
        /// Sign-in saved by versions that kept it in the sync database.
        /// </summary>
        public DbTable<LoginRecord> LoginSettings { get; }

        /// <summary>
        /// User settings saved by versions that kept them in the sync database.
        /// </summary>
        public DbTable<UserSettingsRecord> UserSettings { get; }

        public SyncDbProvider(Database database)
        {
            var connection = database.Connection;
            SyncRootCache = new DbTable<SyncRootRecord>(connection);
            CloudEngineTable = new DbTable<CloudEngineRecord>(connection);
            FinalizedTable = new DbTable<FinalizedRecord>(connection);
            FinalizablesTable = new DbTable<FinalizableRecord>(connection);
            UploadFailedTable = new DbTable<UploadFailedItem>(connection);
            DbVersionTable = new DbVersionTable(connection);
            LoginSettings = new DbTable<LoginRecord>(connection);
            UserSettings = new DbTable<UserSettingsRecord>(connection);
        }

        public async Task Initialize()
        {
            await SyncRootCache.Initialize().ConfigureAwait(false);
            await CloudEngineTable.Initialize().ConfigureAwait(false);
            await FinalizedTable.Initialize().ConfigureAwait(false);
            await FinalizablesTable.Initialize().ConfigureAwait(false);
            await UploadFailedTable.Initialize().ConfigureAwait(false);
            await LoginSettings.Initialize().ConfigureAwait(false);
            await UserSettings.Initialize().ConfigureAwait(false);
        }

        /// <summary>
        /// Forgets every sync root of the repository.
        /// </summary>
        public async Task RemoveRepository(string repositoryName)
        {
            this.Log().Info($"Removing sync roots of repository {repositoryName}");
            await SyncRootCache.DeleteWhere(r => r.RepositoryName == repositoryName).ConfigureAwait(false);
        }

        public void Dispose()
        {
        }
    }
}
