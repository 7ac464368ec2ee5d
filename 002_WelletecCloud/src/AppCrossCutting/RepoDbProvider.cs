using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The tables of the per-user repository database. Does not own the <see cref="Database"/>.
    /// </summary>
    public class RepoDbProvider : IDisposable, IEnableLogger
    {
        public CommandsTable CommandsTable { get; }

        public DbTable<HydratedCommandRecord> HydratedCommandsTable { get; }

        public RepositoryCache RepositoryCache { get; }

        public RepoDbProvider(Database database)
        {
            var connection = database.Connection;
            CommandsTable = new CommandsTable(connection);
            HydratedCommandsTable = new DbTable<HydratedCommandRecord>(connection);
            RepositoryCache = new RepositoryCache(connection);
        }

        public async Task Initialize()
        {
            await CommandsTable.Initialize().ConfigureAwait(false);
            await HydratedCommandsTable.Initialize().ConfigureAwait(false);
            await RepositoryCache.Load().ConfigureAwait(false);
        }

        /// <summary>
        /// Forgets the repository and every server item listed for it.
        /// </summary>
        public async Task RemoveRepository(string repositoryName)
        {
            this.Log().Info($"Removing repository {repositoryName}");
            await CommandsTable.DeleteWhere(c => c.RepositoryName == repositoryName).ConfigureAwait(false);
            await RepositoryCache.Remove(repositoryName).ConfigureAwait(false);
        }

        public void Dispose()
        {
        }
    }
}
