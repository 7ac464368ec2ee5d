/*
 * Builds the editable list of folders to back up and writes the user's changes back to sync
 * metadata. LoadOrAddDefaultLocations merges the existing special folders, eligible subfolders of
 * the user directory and the sync roots already stored for the backup repository. It puts them as
 * RootDirectoryViewModel items into BackupFolders and as DirectoryViewModel items into Files, and
 * the constructor's binding mirrors BackupFolders into BackupFolderItems on the main scheduler.
 * SaveAsync later compares BackupFolders with the roots the load cached in _syncRoots, then
 * removes, updates or adds sync roots inside the metadata operation queue, so the load must run
 * before a save.
 */
using DynamicData;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossSolution;
using Welletec.CrossCutting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Welletec.Cloud.Net;

namespace Welletec.Cloud.UI.ViewModels
{
    public abstract class AbstractBackupViewModel : ReactiveViewModel, ICanSetup, IEnableLogger
    {
        /// <summary>
        /// Paths of the user's standard folders, resolved once when the type is initialized; the
        /// load keeps only those that exist on disk.
        /// </summary>
        protected static readonly string[] SpecialFolders = new[]
        {
            KnownFolder.Desktop,
            KnownFolder.Documents,
            KnownFolder.Downloads,
            KnownFolder.Pictures,
            KnownFolder.Music,
            KnownFolder.Videos
        }.Select(KnownFolders.GetPath).ToArray();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Stored sync roots of the backup repository, filled by LoadOrAddDefaultLocations and read
        /// by ApplyBackupChanges to tell removed, updated and added folders apart.
        /// </summary>
        private readonly List<SyncRootViewModel> _syncRoots = new List<SyncRootViewModel>();
        protected readonly SyncDataContext SyncContext;
        protected readonly AppDataContext AppContext;
        protected readonly IVirtualFileProvider _virtualFileProvider;

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { this.RaiseAndSetIfChanged(ref _userName, value); }
        }

        protected AbstractBackupViewModel(SyncDataContext context, IVirtualFileProvider virtualFileProvider)
        {
            SyncContext = context;
            AppContext = context.AppDataContext;
            UserName = ClientInfo.ComputerUserName;
            _virtualFileProvider = virtualFileProvider;
            // Bind assigns _backupFolderItems and keeps it in step with BackupFolders on the main
            // scheduler; the subscription lives in _subscriptions until OnDeactivate disposes it.
            BackupFolders.Connect().ObserveOnMainScheduler().Bind(out _backupFolderItems).Subscribe().DisposeWith(_subscriptions);
        }

        public SourceList<RootDirectoryViewModel> BackupFolders { get; } = new SourceList<RootDirectoryViewModel>();

        private readonly ReadOnlyObservableCollection<RootDirectoryViewModel> _backupFolderItems;

        /// <summary>
        /// The backup folders as the views list them, on the UI thread.
        /// </summary>
        public ReadOnlyObservableCollection<RootDirectoryViewModel> BackupFolderItems => _backupFolderItems;

        /// <summary>
        /// Resolved from the Splat locator on the first SaveAsync; AddBackupFolder and
        /// UpdateBackupFolder use it, which works because they run only inside SaveAsync.
        /// </summary>
        private ISelectiveSync _selectiveSync;
        private SourceList<DirectoryViewModel> _filesSourceList;
        private ObservableCollection<DirectoryViewModel> _files = new ObservableCollection<DirectoryViewModel>();
        /// <summary>
        /// LoadOrAddDefaultLocations clears and refills whichever collection this property
        /// currently holds; the setter swaps it without raising a change notification.
        /// </summary>
        public ObservableCollection<DirectoryViewModel> Files
        {
            get { return _files; }
            set { _files = value; }
        }

        protected abstract Task InitializeAsync();

        /// <summary>
        /// Rebuilds BackupFolders and Files from scratch. Each step appends a name and is-null pair
        /// to nullChecks, so when anything throws, the logged list shows how far the method got and
        /// which values were null before the exception is rethrown.
        /// </summary>
        public async Task LoadOrAddDefaultLocations()
        {
            var nullChecks = new List<KeyValuePair<string, bool>>();
            try
            {
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(AppContext), AppContext == null));
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(AppContext.ClientInfo), AppContext.ClientInfo == null));
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(BackupFolders), BackupFolders == null));
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(SpecialFolders), SpecialFolders == null));

                // Existing special folders as full paths in sorted order; they seed
                // backupLocations, a set, so each path appears once.
                var defaultLocations = SpecialFolders
                    .Select(s => new DirectoryInfo(s))
                    .Where(d => d.Exists)
                    .Select(s => s.FullName)
                    .OrderBy(o => o).ToList();
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(defaultLocations), defaultLocations == null));

                var backupLocations = new HashSet<string>(defaultLocations);

                var exclusions = SyncContext.Platform.GetExclusions();
                nullChecks.Add(new KeyValuePair<string, bool>("exclusions.Items", exclusions.Items == null));
                nullChecks.Add(new KeyValuePair<string, bool>("exclusions.ItemsStartWith", exclusions.ItemsStartWith == null));
                // The device folder name joins the prefix exclusions, so any user-directory entry
                // whose name starts with it is skipped; the check is ordinal, so case must match.
                exclusions.ItemsStartWith.Add(AppContext.ClientInfo.DeviceFolderName);

                // Immediate subfolders of the user directory that are neither system nor hidden
                // and whose name neither equals an exclusion item nor starts with an exclusion
                // prefix. The query is lazy and only runs in the foreach below, after the prefix
                // added above.
                var platformLocations = Directory.EnumerateDirectories(AppContext.ClientInfo.UserDirectoryPath)
                .Select(s => new DirectoryInfo(s)
                ).Where(s =>
                    s.Attributes.HasFlag(FileAttributes.Directory) &&
                    !s.Attributes.HasFlag(FileAttributes.System) &&
                    !s.Attributes.HasFlag(FileAttributes.Hidden) &&
                    !exclusions.Items.Any(ex => { 
                        var result = s.Name.Equals(ex, StringComparison.Ordinal);
                        return result;
                    }) &&
                    !exclusions.ItemsStartWith.Any(ex =>
                    {
                        var result = s.Name.StartsWith(ex, StringComparison.Ordinal);
                        return result;
                    }));

                // Try load exiting backup roots

                var syncRoots = SyncContext.ClientMetadata.GetSyncRoots()
                    .Where(x => x.RepositoryName == AppContext.ClientInfo.BackupRepositoryName).ToList();
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(syncRoots), syncRoots == null));
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(_syncRoots), _syncRoots == null));
                
                this.Log().Info(Constants.IncludeFromCloudErrorMetricsEvent, $"{this.GetType().Name} Syncroots loaded.");
                // Contains compares against a new wrapper, so skipping roots already held depends
                // on how SyncRootViewModel defines equality; null records are skipped.
                foreach (var syncRoot in syncRoots.Where(s => s != null && !_syncRoots.Contains(new SyncRootViewModel(s))))
                    _syncRoots.Add(new SyncRootViewModel(syncRoot));

                // Get existing or create new repository
                var repository = SyncContext.ServerMetadata.GetOrCreateRepositoryByName(AppContext.ClientInfo.BackupRepositoryName);
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(repository), repository == null));
                // A repository that is not yet stored gets its device type, display name and
                // platform from the client info; it is not saved here.
                if (!repository.IsStored())
                {
                    repository.DeviceType = AppContext.ClientInfo.DeviceType;
                    repository.DisplayName = AppContext.ClientInfo.BackupRepositoryDisplayName;
                    repository.Platform = AppContext.ClientInfo.OsFamily;
                }


                // Build backup folder view model
                var backupFoldersList = new List<RootDirectoryViewModel>();
                var directories = new List<DirectoryViewModel>();
                nullChecks.Add(new KeyValuePair<string, bool>(nameof(platformLocations), platformLocations == null));
                // User-directory folders that are not special folders are added after the
                // defaults, in sorted order; the set ignores a path already present.
                foreach (var location in platformLocations
                    .Select(s => s.FullName)
                    .Except(defaultLocations)
                    .OrderBy(s => s))
                {
                    if(!backupLocations.Contains(location)) 
                        backupLocations.Add(location);                    
                }

                foreach (var path in backupLocations)
                {
                    // SingleOrDefault throws when two stored roots share a path, which the catch
                    // below logs and rethrows. A path with no stored root gets a new record and an
                    // empty exclusion map; a stored one loads its descendant map from client
                    // metadata.
                    var root = syncRoots.SingleOrDefault(s => s.Path == path);
                    var exclusionDescendants = new Dictionary<string, bool>();
                    if (root == null)
                        root = new SyncRootRecord { Path = path };
                    else
                        exclusionDescendants = await SyncContext.ClientMetadata.GetSyncRootDescendantsAsync(root);

                    // Only new records get the backup repository name; stored ones keep theirs.
                    if (!root.IsStored())
                        root.RepositoryName = AppContext.ClientInfo.BackupRepositoryName;

                    var directory = AddBackupFolderNode(root, repository, exclusionDescendants);
                    // A folder that a virtual file provider reports on is shown disabled and
                    // labelled with that provider's name.
                    var provider = _virtualFileProvider.LoadProvider(directory.Path);
                    var item = new DirectoryViewModel(directory);
                    if (!string.IsNullOrEmpty(provider))
                    {
                        item.IsEnabled = false;
                        item.Provider = provider;
                    }
                    // Sets only this item's check state, without passing it to ancestors or
                    // descendants; an unset IsChecked counts as unchecked.
                    item.SetIsChecked(directory.IsChecked.GetValueOrDefault(), ignoreAncestors: true, ignoreDescendants: true);
                    item.LoadFirstLevelDescendants(true);
                    backupFoldersList.Add(directory);
                    directories.Add(item);
                }

                // Connecting to a DynamicData SourceList first delivers its current items as one
                // AddRange change, which the handler copies into _files. The subscription is
                // disposed at once, so later edits to _filesSourceList do not reach Files.
                _filesSourceList = new SourceList<DirectoryViewModel>();
                _filesSourceList.Edit(cache =>
                {
                    cache.Clear();
                    cache.AddRange(directories);
                });

                _files.Clear();
                _filesSourceList.Connect()
                    .Subscribe(changes =>
                    {
                        foreach (var change in changes)
                            if (change.Reason == ListChangeReason.AddRange)
                            {
                                _files.AddRange(change.Range);
                            }
                    }).Dispose();

                // BackupFolders is replaced in a single edit, so the bound BackupFolderItems
                // receives one clear-and-add change set.
                BackupFolders.Edit(innerCache =>
                {
                    innerCache.Clear();
                    innerCache.AddRange(backupFoldersList);
                });
            }
            catch (Exception ex)
            {
                // Produces text such as "AppContext is null False,ClientInfo is null False", since
                // nameof on a member access yields only the last name.
                var nullParamInfo = string.Join(",", nullChecks.Select(x => $"{x.Key} is null {x.Value}").ToArray());
                this.Log().Info(ex, $"{Constants.IncludeFromCloudErrorMetricsEvent}Failed to LoadOrAddDefaultLocations. {nullParamInfo}");
                throw;
            }
        }

        /// <summary>
        /// Serialises saving with other metadata operations. The queue is waited on first and
        /// released in finally, even when a step throws. The path cache is loaded before
        /// ApplyBackupChanges and cleared after it, and the shell and Explorer refresh only after
        /// the apply succeeds.
        /// </summary>
        public async Task SaveAsync(CancellationToken ct = default)
        {
            try
            {
                //Enter OperationQueue to avoid possible collision on SaveAsync:ApplyBackupChanges and Add Repository:CreateVirtualFile
                await SyncContext.ClientMetadata.OperationQueueWait();

                _selectiveSync ??= Locator.Current.GetService<ISelectiveSync>();
                await _selectiveSync.LoadIncludedPathCache().ConfigureAwait(false);//Load the cache to avoid REPEATED QUERIES AddBackupFolder:UpdatePath
                await ApplyBackupChanges().ConfigureAwait(true);//Have to explicit change the context
                _selectiveSync.ClearIncludedPathCache(); //Delete this object instance, dispose db connection. Don't want to store duplicated data.

                SyncContext.ClientMetadata.OperationQueueCleanup(); //Make possible ClientMetadata deletion at Repository:OnSyncRootRemoved
                SyncContext.Platform.RefreshShellFolderWindows();
                SyncContext.Platform.RefreshExplorer();
            }
            finally
            {
                SyncContext.ClientMetadata.OperationQueueRelease(); //Release OperationQueue
            }
        }

        /// <summary>
        /// When the sync root's path no longer exists on disk, the node is made inactive and
        /// frozen. On the next save ApplyBackupChanges then removes a matching stored root and
        /// never adds the folder.
        /// </summary>
        private RootDirectoryViewModel AddBackupFolderNode(SyncRoot syncRoot, Repository repository, Dictionary<string, bool> exclusions)
        {
            var folder = new RootDirectoryViewModel(syncRoot, repository, exclusions);

            // Work around for non existent folder
            if (!string.IsNullOrEmpty(folder.Path) && !Directory.Exists(folder.Path))
            {
                folder.Active = false;
                folder.Frozen = true;
            }
            return folder;
        }

        /// <summary>
        /// Makes three passes over BackupFolders against the cached roots of the backup repository:
        /// remove, then update, then add. Each pass awaits its items one by one.
        /// </summary>
        private async Task ApplyBackupChanges()
        {
            this.Log().Info($"{this.GetType().Name} ApplyBackupChanges");

            var removedBackupFolders = BackupFolders.Items.Where(b => !b.Active).ToList();
            var syncRoots = _syncRoots.Where(root => root.RepositoryName == AppContext.ClientInfo.BackupRepositoryName).ToList();
            // A root is removed when an inactive folder has its path and either the same
            // repository name, or the root is frozen and the folder has no repository name.
            var removedRoots = syncRoots.Where(root => removedBackupFolders.Any(removed => root.Path == removed.Path 
                && ((root.Frozen && removed.RepositoryName == null) || root.RepositoryName == removed.RepositoryName))).ToList();

            foreach (var root in removedRoots)
            {
                await RemoveSyncRoot(syncRoots, root);
            }

            syncRoots = syncRoots.Except(removedRoots).ToList();

            // Folders that still match a remaining root by path and repository name are updated
            // only when dirty.
            var updatedFolders = BackupFolders.Items.Where(folder => syncRoots.Any(root => folder.Path == root.Path && folder.RepositoryName == root.RepositoryName)).Where(x => x.IsDirty).ToList();
            foreach (var item in updatedFolders)
            {
                await UpdateBackupFolder(item);
            }

            // A folder counts as added when it is active and no remaining root has both its path
            // and its repository name; for example, folder /a in repository R next to root /a in
            // repository S is added as a new root.
            var addedFolders = BackupFolders.Items.Where(folder => syncRoots
                .All(root => folder.Path != root.Path || (root.Path == folder.Path && root.RepositoryName != folder.RepositoryName))).Where(folder => folder.Active).ToList();
            foreach (var item in addedFolders)
            {
                await AddBackupFolder(item);
            }
        }

        /// <summary>
        /// Resolves the folder's repository, creating and storing its record through the repository
        /// cache if it is not stored yet, so it exists before AddSyncRoot registers the root with
        /// its device type and selections. The selective-sync path is updated last, from the
        /// returned root.
        /// </summary>
        private async Task AddBackupFolder(RootDirectoryViewModel directory)
        {
            var repository = directory.Repository;

            this.Log().Info($"{this.GetType().Name} Added folder {directory.Path}");

            // Get existing or create new repository
            var repo = repository.ToRepository() ?? SyncContext.ServerMetadata.GetOrCreateRepositoryByName(repository.RepositoryName);
            if (!repository.IsStored)
            {
                repo.DeviceType = repository.DeviceType;
                repo.DisplayName = repository.DisplayName;
                repo.Platform = repository.Platform;
                repo = await SyncContext.RepoDbProvider.RepositoryCache.GetOrCreateRepositoryRecord(repo).ConfigureAwait(false);
            }

            var syncRoot = await SyncContext.ClientMetadata.AddSyncRoot(directory.ToSyncRoot(), repo.DeviceType, directory.Selections).ConfigureAwait(false);

            // Ensure backup database is snappy
            await _selectiveSync.UpdatePath(syncRoot, directory).ConfigureAwait(false);
        }

        /// <summary>
        /// Watching of the folder stops before the selective-sync path and then the stored
        /// selections are updated; nothing here restarts the watcher.
        /// </summary>
        private async Task UpdateBackupFolder(RootDirectoryViewModel directory)
        {
            var syncRoot = directory.ToSyncRoot();

            this.Log().Info($"{this.GetType().Name} Updated folder {directory.Path}");
            // Stop watcher for folder operation
            SyncContext.Watcher.Unwatch(syncRoot.Path);

            // Ensure backup database is snappy
            await _selectiveSync.UpdatePath(syncRoot, directory).ConfigureAwait(false);

            //UpdateSyncRootSelections
            await SyncContext.ClientMetadata.UpdateSyncRoot(syncRoot, directory.Selections).ConfigureAwait(false);
        }

        /// <summary>
        /// Single throws if the list holds no root or several roots with this path. The wrapper is
        /// reset before conversion, then unwatched and unsubscribed from the virtual filesystem;
        /// server folder references are removed only if the repository still exists, and the client
        /// sync root record goes last.
        /// </summary>
        private async Task RemoveSyncRoot(IReadOnlyList<SyncRootViewModel> syncRoots, SyncRootViewModel root)
        {
            // Get the root
            var original = syncRoots.Single(x => x.Path == root.Path);

            this.Log().Debug($"{this.GetType().Name} Removed folder {original.Path}");

            // Reset all values
            original.Reset();

            // Work with metadata
            var syncRoot = original.ToSyncRoot();
            SyncContext.Watcher.Unwatch(syncRoot.Path);

            await SyncContext.VirtualFilesystem.UnsubscribeLocalFolder(original.Path).ConfigureAwait(false);
            if (SyncContext.ServerMetadata.GetRepositoryByName(syncRoot.RepositoryName) != null)
            {
                await SyncContext.ServerMetadata.RemoveFolderReferences(syncRoot).ConfigureAwait(false);
            }
            await SyncContext.ClientMetadata.RemoveSyncRoot(syncRoot).ConfigureAwait(false);
        }

        /// <summary>
        /// Clearing disposes the constructor's BackupFolders binding, so BackupFolderItems stops
        /// tracking BackupFolders; the container itself is then disposed.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            _subscriptions.Clear();
            _subscriptions.Dispose();
            base.OnDeactivate(close);
        }
    }
}
