using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The server side as last listed: repositories (repository cache) and their items (commands
    /// table), refreshed from the digital vault by <see cref="SynchronizeRepositoriesMetadata"/>.
    /// </summary>
    public class ServerMetadataProvider : IServerMetadataProvider, IEnableLogger
    {
        private readonly IDigitalVaultClient _client;
        private readonly RepoDbProvider _repoDbProvider;
        private readonly IObserver<ISyncProgressBase> _syncProgress;

        private RepositoryCache Repositories => _repoDbProvider.RepositoryCache;

        private CommandsTable Commands => _repoDbProvider.CommandsTable;

        public ServerMetadataProvider(IDigitalVaultClient client, RepoDbProvider repoDbProvider,
            IPathMetadataProvider pathMetadataProvider, IObserver<ISyncProgressBase> syncProgress,
            IBlacklistProvider blacklistProvider, string backupRepositoryName)
        {
            _client = client;
            _repoDbProvider = repoDbProvider;
            _syncProgress = syncProgress;
        }

        public List<Repository> GetRepositories()
        {
            return Repositories.All();
        }

        public Repository GetRepositoryByName(string repositoryName)
        {
            return Repositories.Get(repositoryName);
        }

        public Repository GetRepositoryById(Guid uniqueId)
        {
            return GetRepositories().FirstOrDefault(r => PathMetadataProvider.RepositoryId(r.Name) == uniqueId);
        }

        public Repository GetOrCreateRepositoryByName(string repositoryName)
        {
            return GetRepositoryByName(repositoryName) ?? new Repository { Name = repositoryName, DisplayName = repositoryName };
        }

        /// <summary>
        /// The repositories the server lists, as new objects: the stored ones change only when
        /// synchronized. The batch ETag follows the listed ETag.
        /// </summary>
        public async Task<List<Repository>> GetRepositoriesFromServer(CancellationToken cancellationToken = default)
        {
            var serverRepositories = await _client.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            var result = new List<Repository>();
            foreach (var serverRepository in serverRepositories)
            {
                var known = GetRepositoryByName(serverRepository.Name);
                var repository = known == null ? new Repository { Name = serverRepository.Name } : new Repository(known);
                repository.DisplayName = serverRepository.DisplayName;
                repository.DeviceType = serverRepository.DeviceType;
                repository.Platform = serverRepository.Platform;
                repository.TotalUsage = serverRepository.TotalUsage;
                repository.IsBacktrackEnabled = serverRepository.IsBacktrackEnabled;
                repository.ETag = serverRepository.ETag;
                repository.BatchETag = serverRepository.ETag;
                result.Add(repository);
            }
            return result;
        }

        public async Task<string> GetRepositoryPlatform(Repository repository, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(repository.Platform))
            {
                return repository.Platform;
            }
            var serverRepository = (await GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false))
                .FirstOrDefault(r => r.Name == repository.Name);
            return serverRepository?.Platform;
        }

        public Task<List<Command>> GetRepositoryChangesFromServer(Repository repository, CancellationToken cancellationToken)
        {
            return _client.GetRepositoryItems(repository.Name, cancellationToken);
        }

        /// <summary>
        /// Lists each repository on the server and replaces the stored items with the listing;
        /// an item keeps its local content state while its checksum is unchanged.
        /// </summary>
        public async Task SynchronizeRepositoriesMetadata(List<Repository> repositories, CancellationToken cancellationToken)
        {
            foreach (var repository in repositories)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var items = await _client.GetRepositoryItems(repository.Name, cancellationToken).ConfigureAwait(false);
                var stored = (await Commands.ByRepository(repository.Name).ConfigureAwait(false))
                    .ToDictionary(c => c.Key);
                var records = items.Select(item =>
                {
                    var key = CommandRecord.MakeKey(repository.Name, item.ServerPath);
                    stored.TryGetValue(key, out var previous);
                    var unchanged = previous != null && previous.Checksum == item.Checksum;
                    return new CommandRecord
                    {
                        Key = key,
                        RepositoryName = repository.Name,
                        ServerPath = item.ServerPath,
                        ItemUniqueId = string.IsNullOrEmpty(item.ItemUniqueId) ? ItemId(repository.Name, item.ServerPath) : item.ItemUniqueId,
                        ParentUniqueId = ParentId(repository.Name, item.ServerPath),
                        Checksum = item.Checksum,
                        ContentToken = item.ContentToken,
                        Size = item.Size,
                        IsRootFolder = item.IsRootFolder,
                        VersionCreated = item.VersionCreated,
                        FileState = unchanged ? previous.FileState : FileState.Listed,
                        PendingRestore = previous?.PendingRestore ?? false
                    };
                }).ToList();
                await Commands.DeleteWhere(c => c.RepositoryName == repository.Name).ConfigureAwait(false);
                await Commands.AddRange(records, true).ConfigureAwait(false);
                await Repositories.Save(repository).ConfigureAwait(false);
                this.Log().Info($"Repository {repository.Name}: {records.Count} items listed");
            }
        }

        /// <summary>
        /// Creates the repository on the server with its client attributes, then keeps it with the ETag the server
        /// gave and lists it.
        /// </summary>
        public async Task CreateRepository(Repository repository, CancellationToken cancellationToken)
        {
            var response = await _client.CreateRepository(repository.Name, repository.GetDvAttributes(), cancellationToken).ConfigureAwait(false);
            repository.ETag = repository.BatchETag = response.RepositoryETag;
            await SynchronizeRepositoriesMetadata(new List<Repository> { repository }, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateBatchETag(string repositoryName, string batchETag)
        {
            var repository = GetOrCreateRepositoryByName(repositoryName);
            repository.BatchETag = batchETag;
            repository.ETag = batchETag;
            await Repositories.Save(repository).ConfigureAwait(false);
        }

        /// <summary>
        /// The repository's root backup folders (marked Is-Root-Backup-Folder on the server), at the
        /// local paths of their device in /drive/path form.
        /// </summary>
        public Task<List<Command>> GetRepositoryRootFolders(RepositoryRecord repository)
        {
            return GetRepositoryRootFolders(repository.Name);
        }

        public Task<List<Command>> GetRepositoryRootFolders(string repositoryName)
        {
            return Select(repositoryName, c => c.IsRootFolder);
        }

        public Task<List<Command>> GetChildItems(RepositoryRecord repository, string serverPath)
        {
            return GetChildItems(repository.Name, serverPath);
        }

        public Task<List<Command>> GetChildItems(string repositoryName, string serverPath)
        {
            var parent = serverPath.Length > 1 ? serverPath.TrimEnd('/') : serverPath;
            return Select(repositoryName, c => c.ServerPath != parent && PathMetadataProvider.ParentOf(c.ServerPath) == parent);
        }

        public async Task<List<Command>> GetChildrenByUniqueId(Guid uniqueId)
        {
            var repository = GetRepositoryById(uniqueId);
            if (repository != null)
            {
                return await GetChildItems(repository.Name, PathMetadataProvider.ServerSeparator).ConfigureAwait(false);
            }
            var id = uniqueId.ToString();
            var folder = await Commands.AsQuery().Where(c => c.ItemUniqueId == id).FirstOrDefaultAsync().ConfigureAwait(false);
            return folder == null
                ? new List<Command>()
                : await GetChildItems(folder.RepositoryName, folder.ServerPath).ConfigureAwait(false);
        }

        public Task<List<Command>> GetDescendantCommandRecordsByRepositoryPath(RepositoryRecord repository, string serverPath)
        {
            return GetDescendantCommandRecordsByRepositoryPath(repository.Name, serverPath);
        }

        public Task<List<Command>> GetDescendantCommandRecordsByRepositoryPath(string repositoryName, string serverPath)
        {
            var prefix = serverPath.TrimEnd('/') + PathMetadataProvider.ServerSeparator;
            return Select(repositoryName, c => c.ServerPath.StartsWith(prefix, StringComparison.Ordinal));
        }

        public async Task<(bool, Command metaOperationData)> GetStoredItem(string repositoryName, string serverPath)
        {
            var record = await Commands.FindRecord(repositoryName, serverPath).ConfigureAwait(false);
            return (record != null, record?.ToCommand());
        }

        public async Task<(bool, Command)> GetStoredItemByUniqueId(Guid uniqueId)
        {
            var id = uniqueId.ToString();
            var record = await Commands.AsQuery().Where(c => c.ItemUniqueId == id).FirstOrDefaultAsync().ConfigureAwait(false);
            return (record != null, record?.ToCommand());
        }

        public async Task<List<Command>> GetStoredItemByFileState(FileState fileState)
        {
            var records = await Commands.AsQuery().Where(c => c.FileState == fileState).ToListAsync().ConfigureAwait(false);
            return records.Select(r => r.ToCommand()).ToList();
        }

        public async Task SetStoreFileState(Command command, FileState fileState)
        {
            var id = command.ItemUniqueId;
            var record = await Commands.AsQuery().Where(c => c.ItemUniqueId == id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (record == null)
            {
                return;
            }
            record.FileState = fileState;
            command.FileState = fileState;
            await Commands.Update(record).ConfigureAwait(false);
        }

        /// <summary>
        /// Forgets the stored items below the root's folder.
        /// </summary>
        public async Task RemoveFolderReferences(SyncRoot syncRoot)
        {
            if (string.IsNullOrEmpty(syncRoot.ServerPath))
            {
                return;
            }
            var folder = syncRoot.ServerPath.TrimEnd('/');
            var prefix = folder + PathMetadataProvider.ServerSeparator;
            await Commands.DeleteWhere(c => c.RepositoryName == syncRoot.RepositoryName
                                            && (c.ServerPath == folder || c.ServerPath.StartsWith(prefix))).ConfigureAwait(false);
        }

        public async Task AddPendingRestoreItems(SyncRootRecord syncRoot, IEnumerable<Command> folders)
        {
            var keys = folders.Select(f => CommandRecord.MakeKey(syncRoot.RepositoryName, f.ServerPath))
                .Append(CommandRecord.MakeKey(syncRoot.RepositoryName, syncRoot.ServerPath))
                .ToHashSet();
            var records = (await Commands.ByRepository(syncRoot.RepositoryName).ConfigureAwait(false))
                .Where(r => keys.Contains(r.Key)).ToList();
            records.ForEach(r => r.PendingRestore = true);
            await Commands.UpdateRange(records).ConfigureAwait(false);
            await ReportPendingDownloads().ConfigureAwait(false);
        }

        public async Task RemovePendingRestoreItems(SyncRoot syncRoot)
        {
            var prefix = (syncRoot.ServerPath ?? string.Empty).TrimEnd('/') + PathMetadataProvider.ServerSeparator;
            var records = (await Commands.ByRepository(syncRoot.RepositoryName).ConfigureAwait(false))
                .Where(r => r.PendingRestore && (r.ServerPath == syncRoot.ServerPath || r.ServerPath.StartsWith(prefix, StringComparison.Ordinal)))
                .ToList();
            records.ForEach(r => r.PendingRestore = false);
            await Commands.UpdateRange(records).ConfigureAwait(false);
            await ReportPendingDownloads().ConfigureAwait(false);
        }

        /// <summary>
        /// Reports the files below the folders pending restore as the queued downloads of the sync progress.
        /// </summary>
        private async Task ReportPendingDownloads()
        {
            var pending = await Commands.AsQuery().Where(c => c.PendingRestore).ToListAsync().ConfigureAwait(false);
            var files = new List<CommandRecord>();
            foreach (var repositoryName in pending.Select(p => p.RepositoryName).Distinct())
            {
                var folders = pending.Where(p => p.RepositoryName == repositoryName)
                    .Select(p => p.ServerPath.TrimEnd('/') + PathMetadataProvider.ServerSeparator).ToList();
                files.AddRange((await Commands.ByRepository(repositoryName).ConfigureAwait(false))
                    .Where(c => c.Checksum != null && folders.Any(f => c.ServerPath.StartsWith(f, StringComparison.Ordinal))));
            }
            _syncProgress.OnNext(new SyncProgressBase(null, null, null, null, files.Count, files.Sum(f => f.Size), 0));
        }

        /// <summary>
        /// Stores a folder just created on the server, so it is known before the next listing.
        /// </summary>
        public Task AddFolder(string repositoryName, string serverPath)
        {
            return Commands.AddOrUpdate(new CommandRecord
            {
                Key = CommandRecord.MakeKey(repositoryName, serverPath),
                RepositoryName = repositoryName,
                ServerPath = serverPath,
                ItemUniqueId = ItemId(repositoryName, serverPath),
                ParentUniqueId = ParentId(repositoryName, serverPath),
                FileState = FileState.Dehydrated
            });
        }

        public static string ItemId(string repositoryName, string serverPath)
        {
            return PathMetadataProvider.RepositoryId(repositoryName + ":" + serverPath).ToString();
        }

        private static string ParentId(string repositoryName, string serverPath)
        {
            var parent = PathMetadataProvider.ParentOf(serverPath);
            return parent == PathMetadataProvider.ServerSeparator
                ? PathMetadataProvider.RepositoryId(repositoryName).ToString()
                : ItemId(repositoryName, parent);
        }

        private async Task<List<Command>> Select(string repositoryName, Func<CommandRecord, bool> predicate)
        {
            var records = await Commands.ByRepository(repositoryName).ConfigureAwait(false);
            return records.Where(predicate).Select(r => r.ToCommand()).ToList();
        }

        public void Dispose()
        {
        }
    }
}
