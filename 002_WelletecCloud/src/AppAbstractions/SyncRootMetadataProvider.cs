using System.IO;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The sync roots of the sync database, kept in memory.
    /// </summary>
    public class SyncRootMetadataProvider
    {
        private readonly SyncDbProvider _syncDbProvider;
        private readonly object _lock = new object();
        private List<SyncRootRecord> _roots;

        public PathHelper.IsInstance DevicesFolder { get; }

        public IPlatform Platform { get; }

        public SyncRootMetadataProvider(SyncDbProvider syncDbProvider, PathHelper.IsInstance devicesFolder, IPlatform platform)
        {
            _syncDbProvider = syncDbProvider;
            DevicesFolder = devicesFolder;
            Platform = platform;
            _roots = syncDbProvider.SyncRootCache.QueryAll().GetAwaiter().GetResult();
        }

        public List<SyncRootRecord> GetAll()
        {
            lock (_lock)
            {
                return _roots.ToList();
            }
        }

        /// <summary>
        /// The innermost active root holding <paramref name="path"/>, or null.
        /// </summary>
        public SyncRootRecord FindRoot(string path)
        {
            return GetAll()
                .Where(r => string.Equals(r.Path, path, StringComparison.OrdinalIgnoreCase)
                            || path.StartsWith(r.TerminatedPath, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.Path.Length)
                .FirstOrDefault();
        }

        public async Task<SyncRootRecord> Save(SyncRootRecord root)
        {
            if (root.IsStored())
            {
                await _syncDbProvider.SyncRootCache.Update(root).ConfigureAwait(false);
            }
            else
            {
                await _syncDbProvider.SyncRootCache.Add(root).ConfigureAwait(false);
            }
            lock (_lock)
            {
                _roots.RemoveAll(r => r.Id == root.Id);
                _roots.Add(root);
            }
            return root;
        }

        public async Task Remove(SyncRoot root)
        {
            await _syncDbProvider.SyncRootCache.DeleteWhere(r => r.Path == root.Path && r.RepositoryName == root.RepositoryName)
                .ConfigureAwait(false);
            lock (_lock)
            {
                _roots.RemoveAll(r => string.Equals(r.Path, root.Path, StringComparison.OrdinalIgnoreCase)
                                      && r.RepositoryName == root.RepositoryName);
            }
        }
    }
}
