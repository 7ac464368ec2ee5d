/*
 * Frees local disk space by turning hydrated synced files back into placeholders through the
 * virtual filesystem. Start prepares the hydration cache directory, emptying an existing one, then
 * starts a notifier built with a one-hour span that calls OnReleaseHydratedFiles with age cutoffs.
 * ClearTempFiles runs that notifier at once with zero cutoffs, and Dehydrate handles a single
 * command with no age check. Both paths end in TryDehydrate, which updates the hydrated-commands
 * table and the stored file state only after the filesystem reports success. Shutdown disposes the
 * notifier, then empties the cache and releases hydrated files whose access and write times are
 * both before the current time.
 */
using System.IO;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.SharedModel.Services
{
    /// <summary>
    /// Age thresholds that are subtracted from the current time when a release runs; a file must be
    /// older than both to be dehydrated.
    /// </summary>
    public struct CutOffTimes(TimeSpan lastAccessCutoff, TimeSpan lastWriteCutoff)
    {
        public TimeSpan LastAccessCutoff { get; private set; } = lastAccessCutoff;
        public TimeSpan LastWriteCutoff { get; private set; } = lastWriteCutoff;
    }
    public class DehydrationService : IDehydrationService, IEnableLogger, IEnableMetricsEventManager
    {
        private readonly SyncDataContext _syncDataContext;
        private readonly IVirtualFilesystem _virtualFilesystem;
        private readonly AppSettings _appSetting;

        /// <summary>
        /// Created in Start and disposed and set to null by Cleanup; ClearTempFiles calls through
        /// it, so Start must have run first.
        /// </summary>
        private MessageNotifier<CutOffTimes> _releaseHydratedFilesNotifier = null;
        /// <summary>
        /// Taken from the client info in Start; ClearCache reads it, so Start must set it before
        /// any cache clearing.
        /// </summary>
        private string _cachePath;

        public DehydrationService(SyncDataContext syncDataContext, IVirtualFilesystem virtualFilesystem, AppSettings appSettings)
        {
            _syncDataContext = syncDataContext;
            _virtualFilesystem = virtualFilesystem;
            _appSetting = appSettings;
        }

        public void Start()
        {
            _cachePath = _syncDataContext.AppDataContext.ClientInfo.CachePath;
            // A missing directory is created; an existing one has its top-level files deleted on a
            // background task that is not awaited, so Start goes on while deletion runs.
            if (!Directory.Exists(_cachePath))
            {
                Directory.CreateDirectory(_cachePath);
            }
            else
            {
                ClearCache(_syncDataContext.AppCancellationToken);
            }

            // Passes a zero span, a one-hour span, the release callback and default cutoffs of 6
            // hours since last access and 12 hours since last write.
            _releaseHydratedFilesNotifier = new MessageNotifier<CutOffTimes>(
                TimeSpan.Zero,
                TimeSpan.FromHours(1),
                OnReleaseHydratedFiles,
                new CutOffTimes(TimeSpan.FromHours(6), TimeSpan.FromHours(12)));

            _releaseHydratedFilesNotifier.Start();
        }

        public void Shutdown()
        {
            try
            {
                // The notifier is disposed even when the virtual filesystem is not initialized,
                // because that check comes after.
                Cleanup();

                if (!_virtualFilesystem.IsInitialized)
                {
                    return;
                }

                // A default token can never be cancelled, so WaitAll blocks until both tasks
                // finish; a failure in either surfaces as an AggregateException, which the catch
                // below logs.
                var cancellationToken = default(CancellationToken);
                var task1 = ClearCache(cancellationToken);
                // Cutoffs of now release every hydrated file whose last access and last write are
                // both before this moment.
                var task2 = ReleaseHydratedFiles(DateTime.Now, DateTime.Now, cancellationToken);

                Task.WaitAll(new[] { task1, task2 }, cancellationToken);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while shutting down dehydration service.");
            }
        }

        public async Task ClearTempFiles(CancellationToken cancellationToken)
        {
            if (!_virtualFilesystem.IsInitialized)
            {
                //Nothing to do.
                return;
            }

            try
            {
                await Task.Run(() =>
                {
                    // Zero cutoffs, once subtracted from the current time in
                    // OnReleaseHydratedFiles, release any hydrated file not accessed or written
                    // after that moment.
                    _releaseHydratedFilesNotifier.ExecuteNow(new CutOffTimes(TimeSpan.Zero, TimeSpan.Zero));
                }, cancellationToken).ConfigureAwait(false);

                this.CreateSingleEventInfo(MetricsEvent.DeleteTemporaryFiles);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // IGNORED
            }
            catch (Exception ex)
            {
                // Cancellation-driven exceptions are swallowed by the filter above; any other
                // failure is recorded as a failed metrics event, with the exception message as the
                // reason, and logged.
                this.CreateSingleEventInfo(MetricsEvent.DeleteTemporaryFiles, MetricsEventOperationResult.Failure,
                [(MetricsEventProperties.REASON, ex.Message)]);
                this.Log().Error(ex, "Exception occurred while Clearing Temp Files.");
            }
        }
        /// <summary>
        /// Deletes one cached file synchronously and returns an already completed task; a null or
        /// empty path is only logged at debug level.
        /// </summary>
        public Task OnCleanCachedFile(string request)
        {
            if (string.IsNullOrEmpty(request)) {
                this.Log().Debug("Cache file path is null or empty.");
                return Task.CompletedTask;
            }
            var cachedFile = new FileInfo(request);
            FileHelpers.TryDelete(cachedFile, true);
            return Task.CompletedTask;
        }
        private async Task OnReleaseHydratedFiles(CutOffTimes cutOffTimes)
        {
            // Example: at 14:00 with the default 6 h and 12 h cutoffs, accessCutoff is 08:00 and
            // modifiedCutoff is 02:00, so a file last accessed at 07:00 and written at 01:00
            // qualifies, but one written at 03:00 does not.
            DateTime accessCutoff = DateTime.Now.Add(-cutOffTimes.LastAccessCutoff);
            DateTime modifiedCutoff = DateTime.Now.Add(-cutOffTimes.LastWriteCutoff);
            // Uses the login token, so cancelling that token stops a scheduled pass between files.
            await ReleaseHydratedFiles(accessCutoff, modifiedCutoff, _syncDataContext.LogInCancellationToken).ConfigureAwait(false);
        }

        private Task ClearCache(CancellationToken cancellationToken)
        {
            this.Log().Info("Clearing hydration cache " + _cachePath);

            // Only the top-level files of the cache directory are deleted and subdirectories stay;
            // if the token is already cancelled, Task.Run does not start the delegate.
            return Task.Run(() =>
            {
                var directory = new DirectoryInfo(_cachePath);
                // The file list is a snapshot taken before any deletion starts.
                var files = directory.GetFiles().ToList();
                foreach (var file in files)
                {
                    // Cancellation stops the loop between files; deletions already done remain.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    FileHelpers.TryDelete(file, true);
                }

            }, cancellationToken);
        }

        private async Task ReleaseHydratedFiles(DateTime lastAccessCutoff, DateTime lastWriteCutoff, CancellationToken cancellationToken)
        {

            // Both guards only log and return, so a pass before login or before server metadata is
            // loaded does nothing.
            if (string.IsNullOrEmpty(_syncDataContext.AppDataContext?.UserSettings?.DevicesFolderPath))
            {
                this.Log().Error("Dehydration was called from an invalid state. User settings are not available yet. Check if the user is logged in.");
                return;
            }

            if(_syncDataContext.ServerMetadata is null){
                this.Log().Error("Dehydration was called from an invalid state. Server metadata are not available yet.");
                return;
            }

            // Every item stored as Hydrated is a candidate; whether it is released depends on its
            // local file times below.
            var hydratedFiles = await _syncDataContext.ServerMetadata.GetStoredItemByFileState(FileState.Hydrated).ConfigureAwait(false);
            this.Log().Info("Dehydrating {0} files", hydratedFiles.Count);


            foreach (var file in hydratedFiles) {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var clientPath = string.Empty;
                string parentPath = string.Empty;
                FileInfo fileInfo;

                // A throwing path lookup is only logged; clientPath stays empty and the check
                // below marks the item as Error.
                try
                {
                    (clientPath, parentPath) = _syncDataContext.PathMetadataProvider.GetClientPath(file);

                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, $"Exception in ReleaseHydratedFiles for server path {file.ServerPath}");
                }

                if (string.IsNullOrEmpty(clientPath))
                {
                    await _syncDataContext.ServerMetadata.SetStoreFileState(file, FileState.Error).ConfigureAwait(false);

                    this.Log().Error($"The client path calculated is null for server path: {file.ServerPath}, fil state: {file.FileState}, parent path: {parentPath}");
                    return;
                }

                fileInfo = new FileInfo(clientPath);

                // Files missing on disk are skipped, as are files whose last access or last write
                // is at or after its cutoff.
                if (fileInfo.Exists && fileInfo.LastAccessTime < lastAccessCutoff && fileInfo.LastWriteTime < lastWriteCutoff) {
                    // The placeholder gets the version creation time for all four timestamps and
                    // the stored size, not the local file's values.
                    var creationTime = file.VersionCreated.LocalDateTime;
                    var lastAccessTime = file.VersionCreated.LocalDateTime;
                    var lastWriteTime = file.VersionCreated.LocalDateTime;
                    var changeTime = file.VersionCreated.LocalDateTime;
                    var size = file.Size;

                    await TryDehydrate(file, clientPath, creationTime, lastAccessTime, lastWriteTime, changeTime, size).ConfigureAwait(false);

                }
            }
        }

        private void Cleanup()
        {
            if (_releaseHydratedFilesNotifier != null)
            {
                _releaseHydratedFilesNotifier.Dispose();
                _releaseHydratedFilesNotifier = null;
            }
        }

        /// <summary>
        /// Dehydrates one command on request without checking file age; a client path that cannot
        /// be resolved marks the item as Error instead.
        /// </summary>
        public async Task Dehydrate(Command cmd)
        {
            var creationTime = cmd.VersionCreated.LocalDateTime;
            var lastAccessTime = cmd.VersionCreated.LocalDateTime;
            var lastWriteTime = cmd.VersionCreated.LocalDateTime;
            var changeTime = cmd.VersionCreated.LocalDateTime;
            var size = cmd.Size;
            string clientPath = null;
            string parentPath = null;

            try
            {
                (clientPath, parentPath) = _syncDataContext.PathMetadataProvider.GetClientPath(cmd);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Exception in Dehydrate for server path {cmd.ServerPath}");
            }

            if (string.IsNullOrEmpty(clientPath))
            {
                await _syncDataContext.ServerMetadata.SetStoreFileState(cmd, FileState.Error).ConfigureAwait(false);

                this.Log().Error($"The client path calculated is null for server path: {cmd.ServerPath}, fil state: {cmd.FileState}, parent path: {parentPath}");
                return;
            }

            await TryDehydrate(cmd, clientPath, creationTime, lastAccessTime, lastWriteTime, changeTime, size).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls the virtual filesystem directly with an empty unique id and changes no database
        /// state; only success is logged.
        /// </summary>
        public void CreatePlaceholder(string path, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size)
        {
            if(_virtualFilesystem.TryDehydrate(path, creationTime, lastAccessTime, lastWriteTime, changeTime, size, string.Empty))
            {
                this.Log().Info($"the file with path = {path} that was last Accessed at {lastAccessTime} or modified at {lastWriteTime}   was successfully dehydrated");
            }
        }

        /// <summary>
        /// Returns false without touching the database when the filesystem call fails; any
        /// exception, including one from the database steps after a successful filesystem call, is
        /// logged and also yields false.
        /// </summary>
        private async Task<bool> TryDehydrate(Command cmd, string path, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size)
        {
            try
            {
                if(!_virtualFilesystem.TryDehydrate(path, creationTime, lastAccessTime, lastWriteTime, changeTime, size, cmd.ItemUniqueId))
                {
                    return false;
                }

                var serverPath = cmd.ServerPath;

                // Removes the hydrated-command rows for this server path before the stored state
                // is set to Dehydrated.
                await _syncDataContext.RepoDbProvider.HydratedCommandsTable
                                                     .DeleteWhere(h => h.ServerPath == serverPath)
                                                     .ConfigureAwait(false);

                await _syncDataContext.ServerMetadata.SetStoreFileState(cmd, FileState.Dehydrated).ConfigureAwait(false);
                this.Log().Info($"the file with path = {path} that was last Accessed at {lastAccessTime} or modified at {lastWriteTime}   was successfully dehydrated");

                return true;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while trying to Dehydrate file " + path);
                return false;
            }
        }
    }
}
