using SQLite;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.UI.Models;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The server items of all repositories.
    /// </summary>
    public class CommandsTable : DbTable<CommandRecord>
    {
        public CommandsTable(SQLiteAsyncConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// The item at <paramref name="relativePath"/> of the repository named, or identified by
        /// its unique id, by <paramref name="repository"/>; null when not known.
        /// </summary>
        public async Task<Welletec.Cloud.UI.Models.Command> FindByRepositoryPath(string repository, string relativePath)
        {
            var record = await FindRecord(repository, relativePath).ConfigureAwait(false);
            if (record == null && Guid.TryParse(repository, out var repositoryId))
            {
                var candidates = await Connection.Table<CommandRecord>().Where(c => c.ServerPath == relativePath)
                    .ToListAsync().ConfigureAwait(false);
                record = candidates.FirstOrDefault(c => Welletec.Cloud.Abstractions.PathMetadataProvider.RepositoryId(c.RepositoryName) == repositoryId);
            }
            return record?.ToCommand();
        }

        public Task<CommandRecord> FindRecord(string repositoryName, string serverPath)
        {
            var key = CommandRecord.MakeKey(repositoryName, serverPath);
            return Connection.Table<CommandRecord>().Where(c => c.Key == key).FirstOrDefaultAsync();
        }

        public Task<List<CommandRecord>> ByRepository(string repositoryName)
        {
            return Connection.Table<CommandRecord>().Where(c => c.RepositoryName == repositoryName).ToListAsync();
        }
    }
}
