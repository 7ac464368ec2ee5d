/*
 * Moves stored sync roots to a new folder layout. Roots of other repositories get their old
 * top-level folder segment replaced by the devices folder path. Roots of the current repository
 * that sit under a third-party app folder are merged into one partially selected root per app
 * folder. Both migrations read roots from the client metadata provider and write them back through
 * it, and the local one then flips the server-side root-backup attribute through
 * SetRootBackupAttributes. The repository resolved by name in the constructor is shared by every
 * method, and when it is null both public methods return at once.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Data;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using System.Text.Json;

namespace Welletec.Cloud.Core
{
    public class SyncRootMigrationService : IEnableLogger
    {
        private readonly IDigitalVaultClient _client;
        private readonly IClientMetadataProvider _clientMetadataProvider;
        private readonly IServerMetadataProvider _serverMetadataProvider;
        private readonly IPathMetadataProvider _pathMetadataProvider;

        private readonly Repository _repository;
        private readonly SyncRoot _root;

        private readonly string _userDirectoryPath;
        private readonly string _devicesFolderPath;

        public SyncRootMigrationService(
            IDigitalVaultClient client,
            IClientMetadataProvider clientMetadataProvider,
            IServerMetadataProvider serverMetadataProvider,
            IPathMetadataProvider pathMetadataProvider,
            string repositoryName,
            string userDirectoryPath,
            string devicesFolderPath)
        {
            _client = client;
            _clientMetadataProvider = clientMetadataProvider;
            _serverMetadataProvider = serverMetadataProvider;
            _pathMetadataProvider = pathMetadataProvider;
            // Resolved once here; if this yields null, neither migration does any work for the
            // lifetime of the service.
            _repository = _serverMetadataProvider.GetRepositoryByName(repositoryName);
            _userDirectoryPath = userDirectoryPath;
            _devicesFolderPath = devicesFolderPath;
        }

        /// <summary>
        /// Sets the attribute by calling CreateFolder on the folder's own name and parent path with
        /// the attribute attached, sending the repository's current batch ETag; the retry policy
        /// may run the call more than once and passes the caller's token through.
        /// </summary>
        private async Task SetRootBackupAttributes(CancellationToken cancellationToken, string serverPath, string attributeValue)
        {
            var clientAttributes = new Dictionary<string, string>() { { "Is-Root-Backup-Folder", attributeValue } };
            SCFolderCreateResponse? folderCreateResponse = null;
            (string folderName, string parentServerPath) = ServerPathHelper.GetFileNameAndParentPath(serverPath);

            folderCreateResponse = await Policies.RetryOnRecoverableServiceError
                           .ExecuteAsync((ct) =>
                           {
                               return _client.CreateFolder(_repository.Name,
                                                           _repository.BatchETag,
                                                           folderName,
                                                           parentServerPath,
                                                           clientAttributes: clientAttributes,
                                                           cancellationToken: ct);
                           }, cancellationToken)
                           .ConfigureAwait(false);

            // Update batch ETag with the response ETag value
            await _serverMetadataProvider.UpdateBatchETag(_repository.Name, folderCreateResponse.RepositoryETag)
                                         .ConfigureAwait(false);

        }

        public async Task MigrateRemoteSyncRoots(CancellationToken cancellationToken)
        {
            // Takes only roots stored under a repository other than the current one. When
            // _repository is null, no root is read.
            if (_repository is null) return;

            // The name compare ignores case, so a root stored under "Docs" is not picked up when
            // the current repository is "DOCS".
            var syncRoots = _clientMetadataProvider.GetSyncRoots((s) => !s.RepositoryName.Equals(_repository.Name, StringComparison.InvariantCultureIgnoreCase));
            var syncRootsToUpdate = new List<SyncRootRecord>();

            foreach (var sr in syncRoots)
            {
                // Roots whose path already contains the devices folder path are skipped, so a
                // second run leaves migrated roots alone.
                if (!sr.Path.Contains(_devicesFolderPath) && _userDirectoryPath.Length + 1 < sr.Path.Length)
                {
                    // Skips the user directory path plus one separator, so the first element of
                    // dirArray is the old top-level folder under the user directory. Paths not
                    // longer than that prefix are skipped, as in the local migration.
                    int len = _userDirectoryPath.Length + 1;
                    // Example: user directory "C:\U" (length 4) gives len 5, and root
                    // "C:\U\Old\Docs\A" yields "Old\Docs\A", split into ["Old","Docs","A"], which
                    // becomes [devices path,"Docs","A"] and is joined as devices path + "\Docs\A".
                    var dirArray = sr.Path.Substring(len).Split(PathHelper.DirectorySeparatorChar);
                    // A single segment is the old top-level folder itself; such a root is left
                    // unchanged and not saved.
                    if (dirArray.Length > 1)
                    {
                        // replace old device folder path with new one
                        dirArray[0] = _devicesFolderPath;
                        var newPath = string.Join(PathHelper.DirectorySeparatorChar, dirArray);
                        // The record is changed in place and reaches storage only through the
                        // batch update below.
                        sr.Path = newPath;

                        // Update sync root record
                        syncRootsToUpdate.Add((SyncRootRecord)sr);
                    }
                }
            }

            // Update database
            if (syncRootsToUpdate.Count > 0)
            {
                // All changed roots are written in one call, and no call is made when none
                // matched.
                await _clientMetadataProvider.UpdateSyncRootRange(syncRootsToUpdate)
                                             .ConfigureAwait(false);
            }
        }

        public async Task MigrateLocalSyncRoots(CancellationToken cancellationToken)
        {
            // Get all sync roots having the current selected repository name
            if (_repository is null) return;

            var repoName = _repository.Name;
            // Only roots stored under the current repository are taken here, the inverse of the
            // remote migration's filter.
            var syncRoots = _clientMetadataProvider.GetSyncRootsByRepository(repoName);

            // Prepare list of third party roots and descendants
            Dictionary<SyncRoot, Dictionary<string, bool>> tpaRoots = new();
            List<string> tpaRootDistinctPaths = new List<string>();
            foreach (var tpa in syncRoots)
            {
                // Uses the same user-directory prefix skip as the remote migration; a root counts
                // as third-party when its relative path has at least two segments and the first
                // contains any known third-party app name.
                int len = _userDirectoryPath.Length + 1;
                if (len < tpa.Path.Length)
                {
                    var dirArray = tpa.Path.Substring(len).Split(PathHelper.DirectorySeparatorChar);
                    if (dirArray.Length > 1 && Constants.ThirdPartyAppNames.Count(tpa => dirArray[0].Contains(tpa)) > 0)
                    {
                        // Each matching root's descendant map (path to selection flag) is kept
                        // under that root so its selections can be replayed onto the merged root
                        // later.
                        var descendants = await _clientMetadataProvider.GetSyncRootDescendantsAsync(tpa)
                                                                       .ConfigureAwait(false);
                        tpaRoots.Add(tpa, descendants);

                        // Several old roots can map to the same third-party root path; the
                        // case-insensitive check keeps one entry per folder, so each app folder
                        // yields a single new root.
                        var path = _pathMetadataProvider.GetThirdPartyRootPath(tpa.Path);
                        if (!tpaRootDistinctPaths.Exists((s) => s.Equals(path, StringComparison.OrdinalIgnoreCase)))
                        {
                            tpaRootDistinctPaths.Add(path);
                        }

                    }
                }
            }

            // Create third party app sync roots
            var rootTPAEntries = new List<RootDirectoryViewModel>();
            foreach (var tpRoot in tpaRootDistinctPaths)
            {
                var tpaRootEntry = new SyncRootRecord { Path = tpRoot, IsPartiallySelected = true, RepositoryName = repoName };

                var repository = _serverMetadataProvider.GetOrCreateRepositoryByName(repoName);

                var dvmTPA = new DirectoryViewModel(new DirectoryInfo(tpRoot));
                // Loads the whole tree from disk so that every file under the folder gets a
                // selection entry.
                await dvmTPA.LoadDescendantsAsync(true);

                // Update selection for all these files to false
                var selectionsTPA = dvmTPA.Files.Flatten().Select((f) => (f.Path)).ToDictionary((f) => (f), (f) => false);
                selectionsTPA.Add(tpRoot, false);

                var rootVMTPA = new RootDirectoryViewModel(tpaRootEntry!, repository!, selectionsTPA);

                // Update the tree to have 3rd Party selected descendants properly checked
                foreach (var tp in tpaRoots.Where((tp) => tp.Key.Path.StartsWith(rootVMTPA.Path))
                                           .ToList())
                {
                    rootVMTPA.UpdatePropertiesForThirdPartyRoots(tp.Value);
                }

                rootTPAEntries.Add(rootVMTPA);
            }

            // Create root metadata entries
            foreach (var item in rootTPAEntries.ToList())
            {
                // Flags are inverted before storage, e.g. a view-model entry {"App\a.txt": false}
                // is stored as true.
                var selections = item.Selections.ToDictionary(k => k.Key, v => !v.Value);
                // Old roots under the new root's terminated path are handed over for removal
                // together with the new root, so the metadata swap happens in one provider call.
                var rootsToRemove = tpaRoots.Select((tpa) => (tpa.Key)).Where((sr) => sr.Path.StartsWith(item.ToSyncRoot().TerminatedPath))
                                                                       .ToList();
                await _clientMetadataProvider.AddMigratedThirdPartAppSyncRoot(item.ToSyncRoot(), selections, rootsToRemove)
                                             .ConfigureAwait(false);

                // Remove backup attribute from old sync roots
                foreach (var root in rootsToRemove)
                {
                    // Server attributes change only after the metadata call has completed; an
                    // error here propagates after the local records were already replaced.
                    await this.SetRootBackupAttributes(cancellationToken, root.ServerPath, "false").ConfigureAwait(false);
                }

                // Add backup attribute to new sync roots
                var (rootId, serverFolderName, serverPath) = _pathMetadataProvider.GetServerPath(item.Path);
                await this.SetRootBackupAttributes(cancellationToken, serverPath, "true").ConfigureAwait(false);
            }
        }
    }
}
