using System.IO;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The local side of syncing: sync roots, the queue of local changes, finalized and failed
    /// uploads. A local file is queued for upload when it is new or differs (size or write time)
    /// from its finalized record.
    /// </summary>
    public class ClientMetadataProvider : IClientMetadataProvider, IEnableLogger
    {
        private readonly SyncDbProvider _syncDbProvider;
        private readonly SyncRootMetadataProvider _syncRootMetadataProvider;
        private readonly IPathMetadataProvider _pathMetadataProvider;
        private readonly IUpstreamLimitEnforcer _limitEnforcer;
        private readonly SyncRootStatusCache _syncRootStatusCache;
        private readonly IObserver<ISyncProgressBase> _syncProgress;
        private readonly ChangesProvider _changesQueue = new ChangesProvider();
        private readonly Subject<FinalizedRecordChange> _finalizeItemChange = new Subject<FinalizedRecordChange>();
        private readonly List<FileDropped> _queuedDrops = new List<FileDropped>();
        private readonly SemaphoreSlim _operationQueue = new SemaphoreSlim(1, 1);
        private volatile bool _paused;
        private volatile bool _started;
        private bool _isFolderAdded;

        public ClientInfo ClientInfo { get; }

        public IObservable<FinalizedRecordChange> FinalizeItemChange => _finalizeItemChange;

        public ClientMetadataProvider(SyncDbProvider syncDbProvider, RepoDbProvider repoDbProvider,
            IObserver<ISyncProgressBase> syncProgress, PathHelper.IsInstance devicesFolder,
            SyncRootMetadataProvider syncRootMetadataProvider, IPathMetadataProvider pathMetadataProvider,
            ClientInfo clientInfo, UserSettings userSettings, AppSettings appSettings, IHashingHelper hashingHelper,
            IPlatform platform, IUpstreamLimitEnforcer limitEnforcer, SyncRootStatusCache syncRootStatusCache,
            FileDropWaitingRoom fileDropWaitingRoom, Subject<NotifyCloud> notifyCloud)
        {
            _syncDbProvider = syncDbProvider;
            _syncRootMetadataProvider = syncRootMetadataProvider;
            _pathMetadataProvider = pathMetadataProvider;
            ClientInfo = clientInfo;
            _limitEnforcer = limitEnforcer;
            _syncRootStatusCache = syncRootStatusCache;
            _syncProgress = syncProgress;
        }

        public void Start()
        {
            _started = true;
            EnqueueQueuedFileDrops();
        }

        public void PauseSync()
        {
            _paused = true;
        }

        public void ResumeSync()
        {
            _paused = false;
        }

        public List<SyncRoot> GetSyncRoots()
        {
            return _syncRootMetadataProvider.GetAll().Cast<SyncRoot>().ToList();
        }

        public List<SyncRoot> GetSyncRoots(Func<SyncRoot, bool> predicate)
        {
            return GetSyncRoots().Where(predicate).ToList();
        }

        public List<SyncRoot> GetSyncRootsByRepository(string repositoryName)
        {
            return GetSyncRoots(r => string.Equals(r.RepositoryName, repositoryName, StringComparison.OrdinalIgnoreCase));
        }

        public Task<Dictionary<string, bool>> GetSyncRootDescendantsAsync(SyncRoot syncRoot)
        {
            var record = FindRecord(syncRoot);
            var selections = string.IsNullOrEmpty(record?.Selections)
                ? new Dictionary<string, bool>()
                : JsonConvert.DeserializeObject<Dictionary<string, bool>>(record.Selections);
            return Task.FromResult(selections);
        }

        public async Task<SyncRoot> AddSyncRoot(SyncRoot syncRoot, string deviceType, Dictionary<string, bool> selections)
        {
            var record = ToRecord(syncRoot);
            record.DeviceType = deviceType;
            record.Active = true;
            // The root is stored at its local path in the form the path resolver reads back for restore and
            // download-all: C:\Users\bob\Docs as /C/Users/bob/Docs.
            record.ServerPath ??= PathMetadataProvider.Combine(PathMetadataProvider.ServerSeparator, record.Path.Replace(":", string.Empty));
            record.Selections = JsonConvert.SerializeObject(selections ?? new Dictionary<string, bool>());
            await _syncRootMetadataProvider.Save(record).ConfigureAwait(false);
            _isFolderAdded = true;
            this.Log().Info($"Sync root added: {record.Path} -> {record.RepositoryName}{record.ServerPath}");
            return record;
        }

        public async Task AddRestoreSyncRoot(SyncRootRecord syncRoot, string deviceType)
        {
            syncRoot.DeviceType = deviceType;
            await _syncRootMetadataProvider.Save(syncRoot).ConfigureAwait(false);
        }

        public async Task AddMigratedThirdPartAppSyncRoot(SyncRoot syncRoot, Dictionary<string, bool> selections, List<SyncRoot> rootsToRemove)
        {
            foreach (var root in rootsToRemove)
            {
                await _syncRootMetadataProvider.Remove(root).ConfigureAwait(false);
            }
            var deviceType = rootsToRemove.Select(r => FindRecord(r)?.DeviceType).FirstOrDefault(t => t != null) ?? ClientInfo.DeviceType;
            await AddSyncRoot(syncRoot, deviceType, selections).ConfigureAwait(false);
        }

        public async Task UpdateSyncRoot(SyncRoot syncRoot, Dictionary<string, bool> selections)
        {
            var record = FindRecord(syncRoot) ?? ToRecord(syncRoot);
            record.Active = syncRoot.Active;
            record.Frozen = syncRoot.Frozen;
            record.Frequency = syncRoot.Frequency;
            record.IsPartiallySelected = syncRoot.IsPartiallySelected;
            record.Selections = JsonConvert.SerializeObject(selections ?? new Dictionary<string, bool>());
            await _syncRootMetadataProvider.Save(record).ConfigureAwait(false);
        }

        public async Task UpdateSyncRootRange(List<SyncRootRecord> syncRoots)
        {
            foreach (var root in syncRoots)
            {
                await _syncRootMetadataProvider.Save(root).ConfigureAwait(false);
            }
        }

        public async Task RemoveSyncRoot(SyncRoot syncRoot)
        {
            _changesQueue.RemoveUnder(syncRoot.Path);
            _syncRootStatusCache.Forget(syncRoot.Path);
            await _syncRootMetadataProvider.Remove(syncRoot).ConfigureAwait(false);
            this.Log().Info($"Sync root removed: {syncRoot.Path}");
        }

        public async Task RemoveAllSyncRoots()
        {
            foreach (var root in GetSyncRoots())
            {
                await RemoveSyncRoot(root).ConfigureAwait(false);
            }
        }

        public async Task RemoveAllSyncRoots(string repositoryName)
        {
            foreach (var root in GetSyncRootsByRepository(repositoryName))
            {
                await RemoveSyncRoot(root).ConfigureAwait(false);
            }
        }

        public async Task EnableSyncRoots(string repositoryName, bool enable)
        {
            foreach (var record in _syncRootMetadataProvider.GetAll().Where(r => r.RepositoryName == repositoryName))
            {
                record.Active = enable;
                await _syncRootMetadataProvider.Save(record).ConfigureAwait(false);
            }
        }

        public async Task SetRootSynced(string repositoryName)
        {
            foreach (var record in _syncRootMetadataProvider.GetAll().Where(r => r.RepositoryName == repositoryName))
            {
                record.Synced = true;
                record.IsMetadataSet = true;
                await _syncRootMetadataProvider.Save(record).ConfigureAwait(false);
            }
        }

        public bool GetIsFolderAdded()
        {
            return _isFolderAdded;
        }

        public void SetIsFolderAdded(bool value)
        {
            _isFolderAdded = value;
        }

        public void EnqueueFileDrop(IList<FileDropped> drops)
        {
            if (_paused || !_started)
            {
                lock (_queuedDrops)
                {
                    _queuedDrops.AddRange(drops);
                }
                return;
            }
            foreach (var drop in drops)
            {
                Enqueue(drop.Path, drop.OldPath);
            }
            ReportQueuedUploads();
        }

        public void EnqueueQueuedFileDrops()
        {
            List<FileDropped> drops;
            lock (_queuedDrops)
            {
                drops = _queuedDrops.ToList();
                _queuedDrops.Clear();
            }
            foreach (var drop in drops)
            {
                Enqueue(drop.Path, drop.OldPath);
            }
            ReportQueuedUploads();
        }

        public Task ProcessFileDrop(FileDropped drop, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Enqueue(drop.Path);
            ReportQueuedUploads();
            return Task.CompletedTask;
        }

        public async Task PollExisting(List<string> paths, CancellationToken cancellationToken)
        {
            var finalized = (await _syncDbProvider.FinalizedTable.QueryAll(r => r.IsUpload).ConfigureAwait(false))
                .ToDictionary(r => r.Path, StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths.Where(Directory.Exists))
            {
                foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    finalized.TryGetValue(file, out var record);
                    Enqueue(file, record);
                }
            }
            ReportQueuedUploads();
        }

        public List<Change> GetAllChanges(params ChangeType[] types)
        {
            return _changesQueue.GetAllChanges(types);
        }

        public bool HasChanges(params ChangeType[] types)
        {
            return _changesQueue.HasChanges(types);
        }

        public async Task<(bool, List<UploadFailedItem>)> GetAllUploadFailedItems()
        {
            var items = await _syncDbProvider.UploadFailedTable.QueryAll().ConfigureAwait(false);
            return (items.Count > 0, items);
        }

        public async Task DeleteUploadFailedItem(UploadFailedItem item, bool notify)
        {
            await _syncDbProvider.UploadFailedTable.DeleteWhere(r => r.Path == item.Path).ConfigureAwait(false);
            if (notify)
            {
                _finalizeItemChange.OnNext(new FinalizedRecordChange(item, FinalizedAction.Moved));
            }
        }

        public async Task<(bool, List<FinalizedRecord>)> GetFinalizedContentsByPath(string path)
        {
            var prefix = PathHelper.MakeTerminated(path);
            var records = await _syncDbProvider.FinalizedTable.QueryAll(r => r.Path.StartsWith(prefix)).ConfigureAwait(false);
            return (records.Count > 0, records.Count > 0 ? records : null);
        }

        /// <summary>
        /// Records a completed upload or move, so the file is not queued again until it changes.
        /// </summary>
        public async Task FinalizeUpload(Change change, string checksum)
        {
            var upload = change.ClientUpload;
            var record = new FinalizedRecord
            {
                Path = upload.ClientPath,
                Checksum = checksum,
                IsUpload = true,
                Size = upload.FileSize,
                RecordLastModified = DateTimeOffset.Now,
                Repository = upload.RepositoryName,
                ServerPath = upload.ServerPath
            };
            await _syncDbProvider.FinalizedTable.AddOrUpdate(record).ConfigureAwait(false);
            await _syncDbProvider.UploadFailedTable.DeleteWhere(r => r.Path == record.Path).ConfigureAwait(false);
            if (upload.OldClientPath != null)
            {
                // A move: the file is no longer backed up under its old name.
                var oldPath = upload.OldClientPath;
                await _syncDbProvider.FinalizedTable.DeleteWhere(r => r.Path == oldPath).ConfigureAwait(false);
                _finalizeItemChange.OnNext(new FinalizedRecordChange(new FinalizedRecord { Path = oldPath, IsUpload = true, Repository = upload.RepositoryName },
                    FinalizedAction.Moved));
            }
            _changesQueue.Remove(change);
            ReportQueuedUploads();
            if (change.Type == ChangeType.ClientUpload)
            {
                _limitEnforcer.UploadedBytes(upload.FileSize);
            }
            _syncRootStatusCache.SetStatus(record.Path, FileStatus.Synced);
            _finalizeItemChange.OnNext(new FinalizedRecordChange(record, FinalizedAction.Added));
        }

        /// <summary>
        /// Records a file brought down from the server.
        /// </summary>
        public async Task FinalizeDownload(string clientPath, string repositoryName, string serverPath, string checksum, long size)
        {
            var record = new FinalizedRecord
            {
                Path = clientPath,
                Checksum = checksum,
                IsUpload = false,
                Size = size,
                RecordLastModified = DateTimeOffset.Now,
                Repository = repositoryName,
                ServerPath = serverPath
            };
            await _syncDbProvider.FinalizedTable.AddOrUpdate(record).ConfigureAwait(false);
            _syncRootStatusCache.SetStatus(clientPath, FileStatus.Synced);
        }

        /// <summary>
        /// Records a failed upload; the change stays queued for the next pass.
        /// </summary>
        public async Task RecordUploadFailure(Change change, string error)
        {
            var upload = change.ClientUpload;
            var existing = await _syncDbProvider.UploadFailedTable.AsQuery().Where(r => r.Path == upload.ClientPath)
                .FirstOrDefaultAsync().ConfigureAwait(false);
            var now = DateTimeOffset.Now;
            var item = new UploadFailedItem
            {
                ClientPath = upload.ClientPath,
                FileSize = upload.FileSize,
                Repository = upload.RepositoryName,
                ServerPath = upload.ServerPath,
                RecordLastModified = now,
                RecordFailedTime = now,
                RecordFirstFailedTime = existing?.RecordFirstFailedTime ?? now,
                Error = error
            };
            await _syncDbProvider.UploadFailedTable.AddOrUpdate(item).ConfigureAwait(false);
            _syncRootStatusCache.SetStatus(item.ClientPath, FileStatus.Error);
            _finalizeItemChange.OnNext(new FinalizedRecordChange(item, FinalizedAction.Failed));
        }

        public Task OperationQueueWait()
        {
            return _operationQueue.WaitAsync();
        }

        public void OperationQueueRelease()
        {
            if (_operationQueue.CurrentCount == 0)
            {
                _operationQueue.Release();
            }
        }

        public void OperationQueueCleanup()
        {
            _changesQueue.Clear();
        }

        private void Enqueue(string path, string oldPath = null)
        {
            var record = _syncDbProvider.FinalizedTable.AsQuery().Where(r => r.Path == path).FirstOrDefaultAsync()
                .GetAwaiter().GetResult();
            var moved = oldPath == null ? null : _syncDbProvider.FinalizedTable.AsQuery().Where(r => r.Path == oldPath && r.IsUpload)
                .FirstOrDefaultAsync().GetAwaiter().GetResult();
            Enqueue(path, record, moved);
        }

        private void Enqueue(string path, FinalizedRecord finalized, FinalizedRecord moved = null)
        {
            var root = _syncRootMetadataProvider.FindRoot(path);
            if (root == null || !root.Active || root.Frozen || root.TransferMode.HasFlag(TransferMode.Restore))
            {
                return;
            }
            if (root.RepositoryName != ClientInfo.BackupRepositoryName || IsExcluded(root, path))
            {
                return;
            }
            var info = new FileInfo(path);
            if (!info.Exists || info.Attributes.HasFlag(FileAttributes.Hidden) || info.Attributes.HasFlag(FileAttributes.System))
            {
                return;
            }
            if (moved != null)
            {
                // A file renamed from a name it was backed up under moves on the server; it goes up
                // as well only when it changed since that upload.
                var movedTo = _pathMetadataProvider.GetServerPath(path);
                _changesQueue.Enqueue(new Change
                {
                    Type = ChangeType.ClientMove,
                    ClientUpload = new ClientUpload
                    {
                        ClientPath = path,
                        OldClientPath = moved.Path,
                        OldServerPath = moved.ServerPath,
                        FileSize = info.Length,
                        LastWriteTimeUtc = info.LastWriteTimeUtc,
                        RepositoryName = movedTo.RepositoryName,
                        ServerPath = movedTo.ServerRelativePath
                    }
                });
                finalized = moved;
            }
            if (finalized != null && finalized.Size == info.Length && finalized.RecordLastModified.UtcDateTime >= info.LastWriteTimeUtc)
            {
                return;
            }
            var serverPath = _pathMetadataProvider.GetServerPath(path);
            _changesQueue.Enqueue(new Change
            {
                Type = ChangeType.ClientUpload,
                ClientUpload = new ClientUpload
                {
                    ClientPath = path,
                    FileSize = info.Length,
                    LastWriteTimeUtc = info.LastWriteTimeUtc,
                    RepositoryName = serverPath.RepositoryName,
                    ServerPath = serverPath.ServerRelativePath
                }
            });
            _syncRootStatusCache.SetStatus(path, FileStatus.Pending);
        }

        /// <summary>
        /// Reports the uploads still queued (count, bytes and paths) to the sync progress the toolbar shows.
        /// </summary>
        private void ReportQueuedUploads()
        {
            var uploads = _changesQueue.GetAllChanges(ChangeType.ClientUpload).Select(c => c.ClientUpload).ToList();
            _syncProgress.OnNext(new SyncProgressBase(uploads.Select(u => u.ClientPath).ToList(),
                uploads.ToDictionary(u => u.ClientPath, u => u.FileSize), uploads.Count, uploads.Sum(u => u.FileSize), null, null, uploads.Count));
        }

        /// <summary>
        /// A partially selected root uploads only the files whose nearest listed ancestor (or the
        /// file itself) is selected.
        /// </summary>
        private static bool IsExcluded(SyncRootRecord root, string path)
        {
            if (!root.IsPartiallySelected || string.IsNullOrEmpty(root.Selections))
            {
                return false;
            }
            var selections = JsonConvert.DeserializeObject<Dictionary<string, bool>>(root.Selections);
            for (var current = path; current != null && current.Length >= root.Path.Length; current = Path.GetDirectoryName(current))
            {
                if (selections.TryGetValue(current, out var selected))
                {
                    return !selected;
                }
            }
            return false;
        }

        private SyncRootRecord FindRecord(SyncRoot syncRoot)
        {
            return syncRoot as SyncRootRecord is { Id: > 0 } stored
                ? stored
                : _syncRootMetadataProvider.GetAll().FirstOrDefault(r =>
                    string.Equals(r.Path, syncRoot.Path, StringComparison.OrdinalIgnoreCase) && r.RepositoryName == syncRoot.RepositoryName);
        }

        private SyncRootRecord ToRecord(SyncRoot syncRoot)
        {
            if (FindRecord(syncRoot) is { } existing)
            {
                return existing;
            }
            return syncRoot as SyncRootRecord ?? new SyncRootRecord
            {
                Path = syncRoot.Path,
                ServerPath = syncRoot.ServerPath,
                RepositoryName = syncRoot.RepositoryName,
                Active = syncRoot.Active,
                Frozen = syncRoot.Frozen,
                Frequency = syncRoot.Frequency,
                TransferMode = syncRoot.TransferMode,
                IsPartiallySelected = syncRoot.IsPartiallySelected
            };
        }

        public void Dispose()
        {
            _finalizeItemChange.OnCompleted();
            _finalizeItemChange.Dispose();
            _operationQueue.Dispose();
        }
    }
}
