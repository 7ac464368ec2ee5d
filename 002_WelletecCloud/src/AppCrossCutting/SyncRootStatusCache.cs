using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The sync status of the paths under the sync roots; each change is pushed to the icon
    /// overlay stream.
    /// </summary>
    public class SyncRootStatusCache
    {
        private readonly ConcurrentDictionary<string, FileStatus> _monitoredPathsCache = new(StringComparer.OrdinalIgnoreCase);
        private readonly SyncRootMetadataProvider _syncRootMetadataProvider;
        private readonly Subject<string> _pathsForIconOverlay;
        private readonly string _backupRepositoryName;

        public SyncRootStatusCache(IPathMetadataProvider pathMetadataProvider, SyncRootMetadataProvider syncRootMetadataProvider,
            RepoDbProvider repoDbProvider, PathHelper.IsInstance devicesFolder, Subject<string> pathsForIconOverlay,
            string backupRepositoryName, Subject<NotifyCloud> notifyCloud)
        {
            _syncRootMetadataProvider = syncRootMetadataProvider;
            _pathsForIconOverlay = pathsForIconOverlay;
            _backupRepositoryName = backupRepositoryName;
        }

        public FileStatus GetStatus(string path)
        {
            return _monitoredPathsCache.TryGetValue(path, out var status) ? status : FileStatus.Unknown;
        }

        public void SetStatus(string path, FileStatus status)
        {
            var previous = GetStatus(path);
            _monitoredPathsCache[path] = status;
            if (previous != status && _syncRootMetadataProvider.FindRoot(path)?.RepositoryName == _backupRepositoryName)
            {
                _pathsForIconOverlay.OnNext(path);
            }
        }

        public void Forget(string path)
        {
            foreach (var key in _monitoredPathsCache.Keys.Where(k => k.StartsWith(path, StringComparison.OrdinalIgnoreCase)))
            {
                _monitoredPathsCache.TryRemove(key, out _);
            }
            _pathsForIconOverlay.OnNext(path);
        }
    }
}
