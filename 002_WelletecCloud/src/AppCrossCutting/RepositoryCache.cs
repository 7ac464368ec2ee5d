using System.Collections.Concurrent;
using SQLite;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The repositories of the repository database, kept in memory after <see cref="Load"/>.
    /// </summary>
    public class RepositoryCache : DbTable<Repository>
    {
        private readonly ConcurrentDictionary<string, Repository> _cache = new(StringComparer.OrdinalIgnoreCase);

        public RepositoryCache(SQLiteAsyncConnection connection) : base(connection)
        {
        }

        public async Task Load()
        {
            await Initialize().ConfigureAwait(false);
            _cache.Clear();
            foreach (var repository in await Connection.Table<Repository>().ToListAsync().ConfigureAwait(false))
            {
                _cache[repository.Name] = repository;
            }
        }

        public new List<Repository> All()
        {
            return _cache.Values.ToList();
        }

        public Repository Get(string name)
        {
            return name != null && _cache.TryGetValue(name, out var repository) ? repository : null;
        }

        public async Task<Repository> GetOrCreateRepositoryRecord(Welletec.Cloud.Abstractions.RepositoryRecord record)
        {
            var existing = Get(record.Name);
            if (existing != null && existing.IsStored())
            {
                return existing;
            }
            var repository = record as Repository ?? new Repository(record);
            if (string.IsNullOrEmpty(repository.ETag))
            {
                repository.ETag = repository.BatchETag ?? string.Empty;
            }
            await Connection.InsertOrReplaceAsync(repository).ConfigureAwait(false);
            _cache[repository.Name] = repository;
            return repository;
        }

        public async Task Save(Repository repository)
        {
            await Connection.InsertOrReplaceAsync(repository).ConfigureAwait(false);
            _cache[repository.Name] = repository;
        }

        public new async Task<int> UpdateRange(IEnumerable<Repository> repositories)
        {
            var list = repositories.ToList();
            foreach (var repository in list)
            {
                _cache[repository.Name] = repository;
            }
            return await Connection.UpdateAllAsync(list).ConfigureAwait(false);
        }

        public async Task Remove(string name)
        {
            _cache.TryRemove(name, out _);
            await Connection.Table<Repository>().DeleteAsync(r => r.Name == name).ConfigureAwait(false);
        }
    }
}
