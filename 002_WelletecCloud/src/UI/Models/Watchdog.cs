/*
 * Keeps the file watcher's paths in line with the backup repository's sync roots and starts scans
 * of existing files. Setup watches new roots and, on the first sync, either submits the files the
 * user picked or scans the new roots. PollExisting restarts a stopped watcher, adds new roots, and
 * scans either all watched paths or only the new ones, depending on the phase. GetNewWatchPaths
 * unwatches roots that no longer qualify and returns the ones still to be watched.
 */
using System.IO;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class Watchdog : IEnableLogger
{
    private readonly SyncDataContext _syncDataContext;
    private readonly AppDataContext _appDataContext;
    private readonly IClientMetadataProvider _client;
    private readonly IWatcher _fileDropWatcher;

    public Watchdog(SyncDataContext context)
    {
        _syncDataContext = context;
        _appDataContext = context.AppDataContext;
        _client = context.ClientMetadata;
        _fileDropWatcher = context.Watcher;
    }

    public async Task Setup()
    {
        var isInitialSync = _appDataContext.UserSettings.IsInitialSync;
        var cancellationToken = _appDataContext.LogInCancellationToken;
        var localWatchPaths = GetNewWatchPaths();
        foreach (var path in localWatchPaths)
            _fileDropWatcher.Watch(path);
        var pollExisting = true;
        if (isInitialSync)
        {
            var backupParams = Locator.Current.GetService<BackupCustomizationParams>();
            var selected = backupParams.FilesSelectedForBackup;
            // When the user picked files for the first backup, each is handed to the client in
            // turn and the full scan is skipped.
            if (selected.Any())
            {
                pollExisting = false;
                foreach (var item in selected)
                {
                    // Checked between files, so a cancelled token stops the loop before the next
                    // file is processed.
                    if (cancellationToken.IsCancellationRequested)
                        throw new OperationCanceledException();
                    await _client.ProcessFileDrop(item, cancellationToken).ConfigureAwait(false);
                }
            }

            // Cleared even when empty, so a later Setup does not submit the same files again.
            backupParams.FilesSelectedForBackup.Clear();
        }

        if (pollExisting)
            await PollExisting(localWatchPaths, SyncingPhases.CheckFileUpdates, cancellationToken).ConfigureAwait(false);
    }

    public async Task PollExisting(SyncingPhases phase)
    {
        var cancellationToken = _appDataContext.LogInCancellationToken;

        if (!_fileDropWatcher.IsActive)
        {
            //restart if was somehow stopped
            this.Log().Debug($"FileDropWatcher IsActive {_fileDropWatcher.IsActive} on Path: {_fileDropWatcher.RootPath}. Restarting...");
            _syncDataContext.StartWatcher();
            var devicesFolder = _syncDataContext.AppDataContext.UserSettings.DevicesFolderPath;
            // Paths may be null after the restart. The != true test treats that like a missing
            // folder and watches it.
            if (_fileDropWatcher.Paths?.Contains(devicesFolder) != true)
                _fileDropWatcher.Watch(devicesFolder);
        }

        var localWatchPaths = GetNewWatchPaths();
        foreach (var path in localWatchPaths)
            _fileDropWatcher.Watch(path);
        // These phases rescan every watched path, including the devices folder. Other phases scan
        // only the roots added just now, which can be an empty list.
        if (phase == SyncingPhases.CheckFileUpdates || phase == SyncingPhases.SyncingAfterPause)
            localWatchPaths = _fileDropWatcher.Paths;
        await PollExisting(localWatchPaths, phase, cancellationToken).ConfigureAwait(false);
    }

    private List<string> GetNewWatchPaths()
    {
        var roots = _client.GetSyncRoots();
        var localWatchPaths = new List<string>();
        var watchedPaths = _fileDropWatcher.Paths;
        foreach (var root in roots.Where(r => r.RepositoryName.Equals(_client.ClientInfo.BackupRepositoryName, StringComparison.OrdinalIgnoreCase)))
        {
            // SingleOrDefault throws if the watcher lists the same path twice. A null result means
            // the root is not watched yet.
            var watchedRoot = watchedPaths.SingleOrDefault(x => x == root.Path);

            // Roots that exist and observe uploads are returned if not yet watched. A watched root
            // whose folder is missing, or that no longer observes uploads, is unwatched right
            // away.
            if (SyncRootHelper.ObservesUploads(root, false))
            {
                if (Directory.Exists(root.Path))
                {
                    if (string.IsNullOrEmpty(watchedRoot))
                        localWatchPaths.Add(root.Path);
                }
                else
                {
                    if (!string.IsNullOrEmpty(watchedRoot))
                        _fileDropWatcher.Unwatch(watchedRoot);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(watchedRoot))
                    _fileDropWatcher.Unwatch(watchedRoot);
            }
        }

        return localWatchPaths;
    }

    private async Task PollExisting(List<string> watchPaths, SyncingPhases phase, CancellationToken cancellationToken)
    {
        // With no paths nothing is scanned, and the syncing phase is left unchanged.
        if (watchPaths.Any())
        {
            _syncDataContext.SyncProgress.SyncingPhase = phase;
            // ConfigureAwait(true) resumes on the captured context, unlike the other awaits in
            // this class.
            await _client.PollExisting(watchPaths, cancellationToken).ConfigureAwait(true);
        }
    }
}
