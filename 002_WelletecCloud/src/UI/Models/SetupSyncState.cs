/*
 * Holds three steps of the sync state machine. SetupSyncState builds an uploader and a metadata
 * synchronizer in OnEntry from one sync service factory. Its Execute synchronizes VFS metadata,
 * runs VfsInitializationSetup and, if the device is ready, starts a watchdog, runs uploads and may
 * show an initial-backup toast. VfsInitializationSetup recreates placeholders for device entries
 * in finalized client metadata that are missing on disk, and maps its failures to triggers.
 * PreSyncState checks whether upstream or repository changes need a sync, refreshes user info and
 * plan state, and maps each kind of service error to the next trigger.
 */
using Welletec.Cloud.Net;
using Welletec.Cloud.Data;
using Welletec.Cloud.Core;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// OnEntry must run before Execute, because _uploads and _synchronize are only created there
    /// and are rebuilt on every entry.
    /// </summary>
    public class SetupSyncState : SyncStateAbstract, IEnableLogger
    {
        readonly IUpstreamLimiter _upstreamLimiter;
        readonly VfsInitializationSetup _vfsInitializationSetup;
        readonly IFileLevelProgressService _transferListService;

        readonly UpdateStatesManager _updateStatesManager;
        private readonly ToolbarManager _toolbarManager;
        private readonly TooltipManager _tooltipManager;
        private readonly IPlatform _platform;
        /// <summary>
        /// Created in OnEntry and left null until then.
        /// </summary>
        SetupSync _uploads;
        SynchronizeFacade _synchronize;

        public SetupSyncState(IUpstreamLimiter upstreamLimiter, 
            VfsInitializationSetup vfsInitializationSetup, 
            IFileLevelProgressService transferListService,
            UpdateStatesManager updateStatesManager,
            ToolbarManager toolbarManager,
            TooltipManager tooltipManager,
            IPlatform platform,
            ILocationUriChangeService locationUriChangeService,
            global::Welletec.Cloud.Abstractions.Nab.IAccountApi accountApi) 
            : base(SyncStates.Sync_State, locationUriChangeService, accountApi)
        {
            _upstreamLimiter = upstreamLimiter;
            _transferListService = transferListService;
            _updateStatesManager = updateStatesManager;
            _toolbarManager = toolbarManager;
            _tooltipManager = tooltipManager;

            _vfsInitializationSetup = vfsInitializationSetup;
            _platform = platform;
        }

        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            // The base call is made before Context is read below. Its task is returned unawaited
            // once both workers are built.
            var task = base.OnEntry(trigger, context);

            // SetupSync and SynchronizeFacade are given the same factory instance.
            var syncFactory = Context.CreateSyncServiceFactory();

            _uploads = new SetupSync(Context.ServerMetadata,  Context.ClientMetadata, _upstreamLimiter, Context.CloudFileVerifier,
                syncFactory, Context.SyncProgressProxy.TransferProgressObserver, Context.AppDataContext.ClientInfo.BackupRepositoryName);
            _synchronize = new SynchronizeFacade(syncFactory, Context.ClientMetadata, Context.ServerMetadata);

            return task;
        }

        public override async Task<SyncTriggers> Execute()
        {
            this.Log().Debug(GetType().Name + ": Check Device Name Change And Update References...");

            // Any result other than VFSSetupSucceeded ends the state at once. That covers
            // NetworkFailure, VFSSetupFailed and SyncFailed from VfsInitializationSetup.
            // Exceptions from the metadata synchronize step are not caught here.
            var state = await VfsSetupTask().ConfigureAwait(false);

            if (state != SyncTriggers.VFSSetupSucceeded)
            {
                return state;
            }

            // If the device is not ready, the state still reports success but skips the watchdog,
            // the uploads and the progress reset.
            if (!Context.AppDataContext.ClientStatus.DeviceStatus.IsReady())
            {
                return SyncTriggers.VFSSetupSucceeded;
            }

            // Progress bindings are reset before the watchdog and the uploads start.
            Context.SyncProgress.ResetBindings();

            var stateCancellationToken = Context.LogInCancellationToken;
            var exitTrigger = SyncTriggers.VFSSetupSucceeded;

            await new Watchdog(Context).Setup().ConfigureAwait(false);
            await _uploads.Execute(stateCancellationToken).ConfigureAwait(false);

            // The toast is shown only when the ShowInitialBackupNotification setting is false.
            // While the toolbar is active, the toast carries a ShowAfterToolbarIsClosed property.
            if (_uploads.IsUploadSyncPerformed)
            {
                if (!Context.AppDataContext.UserSettings.ShowInitialBackupNotification)
                {
                    var initialBackupNotification = SysTrayToastNotification.Create(SysTrayToastNotification.ShowInitialBackup);

                    if (_toolbarManager.IsToolbarActive)
                    {
                        initialBackupNotification.AddProperty("ShowAfterToolbarIsClosed", true);
                    }

                    Context.ClientStatus.SysTrayNotifications.Show(initialBackupNotification);
                }

                // The finalize listener is deactivated only when an upload sync actually ran.
                _transferListService.DeactivateFinalizeListener();
            }

            // Every path that reaches here marks the phase Complete, whether or not uploads ran.
            Context.SyncProgress.SyncingPhase = SyncingPhases.Complete;

            return exitTrigger;
        }

        /// <summary>
        /// Enables settings, refreshes shell folder windows and subscribes to context paths. For
        /// each emitted path it requests an icon refresh of that path and of a fixed shell
        /// location. It always returns VFSSetupSucceeded.
        /// </summary>
        async Task<SyncTriggers> VfsDisabledSetupTask()
        {
            Context.ClientStatus.IsSettingsEnabled = true;

            this.Log().Debug($"{GetType().Name}: refreshing shell folder windows");
            _platform.RefreshShellFolderWindows(true);

            Context.ObservablePaths()
                .Subscribe(path =>
                {
                    _platform.RefreshFileSystemItemIcon(path);
                    _platform.RefreshFileSystemItemIcon("shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}");
                });

            return SyncTriggers.VFSSetupSucceeded;
        }

        /// <summary>
        /// Executes all tasks necessary for the VFS file system layer to work properly.
        /// </summary>
        async Task<SyncTriggers> VfsSetupTask()
        {
            // Metadata is synchronized with the login token before initialization reads client
            // metadata. A throw here skips initialization and leaves IsSettingsEnabled untouched.
            await _synchronize.SynchronizeVfsMetadata(Context.LogInCancellationToken).ConfigureAwait(false);
            var ret = await _vfsInitializationSetup.Execute().ConfigureAwait(false);

            // Settings are enabled whatever trigger initialization returned, as long as nothing
            // threw.
            Context.ClientStatus.IsSettingsEnabled = true;

            return ret;
        }

        /// <summary>
        /// Repeats the device-ready check, progress reset, uploads, toast and phase steps of
        /// Execute. It has no VFS step and no watchdog setup.
        /// </summary>
        async Task<SyncTriggers> UploadsTask()
        {
            if (!Context.AppDataContext.ClientStatus.DeviceStatus.IsReady())
            {
                return SyncTriggers.VFSSetupSucceeded;
            }

            Context.SyncProgress.ResetBindings();

            var stateCancellationToken = Context.LogInCancellationToken;
            var exitTrigger = SyncTriggers.VFSSetupSucceeded;

            await _uploads.Execute(stateCancellationToken).ConfigureAwait(false);

            if (_uploads.IsUploadSyncPerformed)
            {
                if (!Context.AppDataContext.UserSettings.ShowInitialBackupNotification)
                {
                    var initialBackupNotification = SysTrayToastNotification.Create(SysTrayToastNotification.ShowInitialBackup);

                    if (_toolbarManager.IsToolbarActive)
                    {
                        initialBackupNotification.AddProperty("ShowAfterToolbarIsClosed", true);
                    }

                    Context.ClientStatus.SysTrayNotifications.Show(initialBackupNotification);
                }

                _transferListService.DeactivateFinalizeListener();
            }

            Context.SyncProgress.SyncingPhase = SyncingPhases.Complete;

            return exitTrigger;
        }
    }

    /// <summary>
    /// Contains setup and initialization calls for the VFS.
    /// </summary>
    public class VfsInitializationSetup : IEnableMetricsEventManager, IEnableLogger
    {
        private readonly IPlatform _platform;
        private readonly IHydrationService _hydrationService;
        private readonly IDehydrationService _dehydrationService;
        private readonly AppSettings _appSettings;
        private readonly SyncDataContext _syncDataContext;
        private readonly IWindowViewManager _windowManager;


        public VfsInitializationSetup(SyncDataContext context,
            IPlatform platform, IHydrationService hydrationService, IDehydrationService dehydrationService, AppSettings appSettings, IWindowViewManager windowManager)
        {
            _syncDataContext           = context;
            _platform                  = platform;
            _hydrationService          = hydrationService;
            _dehydrationService        = dehydrationService;
            _appSettings               = appSettings;
            _windowManager             = windowManager;
        }


        /// <summary>
        /// Performs all setup and initialization of the VFS.
        /// </summary>
        public async Task<SyncTriggers> Execute()
        {
            // The catch filters are tried in order. A network aggregate gives NetworkFailure, and
            // a path-too-long or folder-reference error gives VFSSetupFailed. Anything else gives
            // SyncFailed, so no exception leaves this method.
            try
            {
                await LoadBackUpFoldersFromFinalizedPath().ConfigureAwait(false);

                this.Log().Debug($"OnDemandAddLetterComplete");

                return SyncTriggers.VFSSetupSucceeded;
            }
            catch (AggregateException ex) when (ex.IsNetworkError())
            {
                this.Log().Error(ex, $"[Unhandled] {GetType().Name}: [Ex.Message:{ex.Message}]");

                return SyncTriggers.NetworkFailure;
            }
            catch (AggregateException ex) when (ex.IsPathTooLongError())
            {
                this.Log().Error(ex, $"[Handled] {GetType().Name}: [Ex.Message:{ex.Message}]");

                return SyncTriggers.VFSSetupFailed;
            }
            catch (AggregateException ex) when (ex.IsFolderReferenceError())
            {
                this.Log().Error(ex, $"[Handled] {GetType().Name}: [Ex.Message:{ex.Message}]");

                return SyncTriggers.VFSSetupFailed;
            }
            catch (Exception ex) when (ex.IsFolderReferenceError())
            {
                this.Log().Error(ex, $"[Handled] {GetType().Name}: [Ex.Message:{ex.Message}]");

                return SyncTriggers.VFSSetupFailed;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"[Unhandled] {GetType().Name}: [Ex.Message:{ex.Message}]");
                return SyncTriggers.SyncFailed;
            }
        }

        /// <summary>
        /// Reads the finalized contents under the devices folder path and orders them by path. A
        /// folder's path is a prefix of its children's paths, so it sorts before them and is
        /// handled first.
        /// </summary>
        async Task LoadBackUpFoldersFromFinalizedPath()
        {
            var appDataContext = _syncDataContext.AppDataContext;

            var devices     = (await _syncDataContext.ClientMetadata
                .GetFinalizedContentsByPath(appDataContext.UserSettings.DevicesFolderPath).ConfigureAwait(false))
                .Item2?.OrderBy(s => s.Path);

            // A null listing (Item2) means there is nothing to restore.
            if (devices == null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Only entries missing on disk are recreated. Each is checked as a directory or a
                // file according to IsFolder.
                if (!(device.IsFolder() ? Directory.Exists(device.Path) : File.Exists(device.Path)))
                {
                    // Only the parent item id from the server path lookup is used.
                    var (itemId, _, parentItemId) = _syncDataContext.PathMetadataProvider.GetServerPath(device.Path);

                    // The split keeps the text before the first occurrence of a backslash plus the
                    // entry name. For example, "C:\Devices\Laptop" with name "Laptop" yields
                    // "C:\Devices". If the name also appears earlier in the path, the piece ends
                    // at that earlier match.
                    var nameFolder = $"\\{device.Name}";

                    await _syncDataContext.VirtualFilesystem.OnDemandCreateChild(parentItemId,
                        device.Path.Split(new[] { nameFolder }, StringSplitOptions.RemoveEmptyEntries)[0],
                        device.Repository).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Requests an icon refresh for the given path and for a fixed shell location. Failures are
        /// logged rather than thrown.
        /// </summary>
        void RefreshPathRecursivelyToRoot(string path)
        {
            try
            {
                _platform.RefreshFileSystemItemIcon(path);

                _platform.RefreshFileSystemItemIcon("shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to request icon refresh for path {path}");
            }
        }

        /// <summary>
        /// Removes the roots one after another, awaiting each before starting the next.
        /// </summary>
        async Task RemoveSyncRoots(List<SyncRoot> syncRoots)
        {
            foreach (var syncRoot in syncRoots)
            {
                await RemoveSyncRoots(syncRoot).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Watching stops first. Pending restore items are removed only for Restore roots, and
        /// server folder references only when the server knows the repository. The client record is
        /// removed last.
        /// </summary>
        async Task RemoveSyncRoots(SyncRoot syncRoot)
        {
            _syncDataContext.Watcher.Unwatch(syncRoot.Path);

            if (syncRoot.TransferMode == TransferMode.Restore)
            {
                await _syncDataContext.ServerMetadata.RemovePendingRestoreItems(syncRoot).ConfigureAwait(false);
            }

            // A repository found by name in server metadata marks the root as a network folder.
            var isNetworkFolder = _syncDataContext.ServerMetadata.GetRepositoryByName(syncRoot.RepositoryName) != null;

            if (isNetworkFolder)
            {
                await _syncDataContext.ServerMetadata.RemoveFolderReferences(syncRoot).ConfigureAwait(false);
            }

            await _syncDataContext.ClientMetadata.RemoveSyncRoot(syncRoot).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Decides whether the workflow should sync next or return to the trigger implied by the
    /// previous state. Every error class is turned into a trigger instead of being rethrown, apart
    /// from aggregates with unmatched inner exceptions.
    /// </summary>
    public class PreSyncState : SyncStateAbstract, IEnableMetricsEventManager
    {
        /// <summary>
        /// Captured in OnEntry. It drives both GetExitTrigger and GetSyncingPhases, so OnEntry must
        /// precede Execute.
        /// </summary>
        private SyncStates _prevState;

        readonly IWorkflowTask _userInfoTask;
        readonly Abstractions.Plans.IStoragePlanProvider _planProvider;
        readonly IUpstreamLimiter _upstreamLimiter;
        private readonly AppSettings _appSettings;
        private readonly TooltipManager _tooltipManager;


        public PreSyncState(
            UserInfoTask userInfoTask,
            Abstractions.Plans.IStoragePlanProvider planProvider,
            IUpstreamLimiter upstreamLimiter,
            AppSettings appSettings,
            TooltipManager tooltipManager,
            ILocationUriChangeService locationUriChangeService,
            global::Welletec.Cloud.Abstractions.Nab.IAccountApi accountApi
        ) : base(SyncStates.PreSync_State, locationUriChangeService, accountApi)
        {
            _userInfoTask = userInfoTask;
            _planProvider = planProvider;
            _upstreamLimiter = upstreamLimiter;
            _appSettings = appSettings;
            _tooltipManager = tooltipManager;
        }


        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            _prevState = context.AppDataContext.ClientStatus.CurrentSyncState;
            return base.OnEntry(trigger, context);
        }

        public override async Task<SyncTriggers> Execute()
        {
            // This default from the previous state is returned unless a sync is found to be needed
            // or an error overrides it.
            var exitTrigger = GetExitTrigger();
            var stateCancellationToken = Context.LogInCancellationToken;

            var watcher = new Watchdog(Context);

            try
            {
                // The limiter is reset before any upstream check reads IsUploadAllowed.
                _upstreamLimiter.Reset();

                // The wait for tooltip dismissal happens only when the device is ready, and it can
                // be cancelled by the login token.
                if (Context.AppDataContext.ClientStatus.DeviceStatus.IsReady())
                {
                    await _tooltipManager.WaitForTooltipDismissal(stateCancellationToken)
                        .ConfigureAwait(false);
                }

                var syncingPhases = GetSyncingPhases();
                await watcher.PollExisting(syncingPhases).ConfigureAwait(false);

                var preSync = new PreSync(Context.ServerMetadata, Context.ClientMetadata, _upstreamLimiter);

                var isSyncRequired = await preSync.IsAllowedAndHasAnyUpstreamChanges().ConfigureAwait(false);
                if(!isSyncRequired)
                {
                    // This polls again only when a folder was added, uploads are allowed and this
                    // is not the initial sync. The do-while checks at least once with no delay
                    // between checks. It stops at the first positive result or once
                    // MaxPreSyncWaitTime has elapsed; with a 10 s limit, it ends at the first
                    // check made after 10 s.
                    if (Context.ClientMetadata.GetIsFolderAdded() && _upstreamLimiter.IsUploadAllowed && !Context.AppDataContext.UserSettings.IsInitialSync)
                    {
                        var MaxWaitTime = _appSettings.MaxPreSyncWaitTime;
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();
                        do
                        {
                            isSyncRequired = await preSync.IsAllowedAndHasAnyUpstreamChanges().ConfigureAwait(false);
                        } while (stopwatch.Elapsed <= MaxWaitTime && !isSyncRequired);
                    }

                    // Runs whatever the loop found. isSyncRequired is then overwritten by
                    // HasAnyRepositoryChanges, and a device name change during that path returns
                    // ReInitializeRequested.
                    await preSync.Execute(stateCancellationToken).ConfigureAwait(false);

                    isSyncRequired = preSync.HasAnyRepositoryChanges;

                    if(isSyncRequired)
                    {
                        if(await preSync.CheckDeviceNameChangeAndUpdateReferences().ConfigureAwait(false))
                        {
                            var workflowDescription = string.Format(
                                      "Device name changed, then reinitialize Sync.");

                            this.Log().Info(workflowDescription, GetType().Name);

                            return SyncTriggers.ReInitializeRequested;
                        }
                    }
                }

                // A last upstream check catches changes that arrived while the steps above ran.
                if (!isSyncRequired)
                {
                    isSyncRequired = await preSync.IsAllowedAndHasAnyUpstreamChanges().ConfigureAwait(false);
                }

                if (!isSyncRequired)
                {
                    Context.SyncProgress.SyncingPhase = SyncingPhases.Complete;
                }

                // Sync replaces the default trigger only when a sync is needed.
                exitTrigger = isSyncRequired ? SyncTriggers.Sync : exitTrigger;

                // User info and the plan check run whether or not a sync is needed. An external
                // plan change sets the Status login prompt before the change is completed.
                await _userInfoTask.Execute(stateCancellationToken).ConfigureAwait(false);
                if (_planProvider.HasPlanChangedByExternalMeans)
                {
                    Context.AppDataContext.UserSettings.LoginPrompt = LoginPrompts.Status.ToString();
                    this.Log().Info("External plan change completed successfully.", GetType().Name);
                    await _planProvider.CompleteExternalPlanChange().ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (stateCancellationToken.IsCancellationRequested)
            {
                // This filter is tried first, so once the login token is cancelled every exception
                // lands here whatever its type. Handle(_ => true) marks all inner exceptions
                // handled.
                if (ex is AggregateException a)
                {
                    a.Flatten().Handle(_ => true);
                }


                var stateTrigger = SyncTriggers.AppPause;
                // A running backtrack requests BacktrackRequested; otherwise the state asks for
                // AppPause.
                if (Context.BacktrackMode == BacktrackMode.Running)
                {
                    stateTrigger = SyncTriggers.BacktrackRequested;
                }

                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, stateTrigger);
            }
            catch (Exception ex) when (ex.IsTrustFailureError())
            {
                if (ex is AggregateException a)
                {
                    a.Flatten().Handle(_ => true);
                }

                // Expired pins give PinExpired; otherwise UntrustedNetwork. Only the untrusted
                // case records the exception as LastError.
                exitTrigger = !Context.AppDataContext.KeyPinningValidator.HasExpiredPins()
                    ? TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.UntrustedNetwork)
                    : TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.PinExpired);

                if (exitTrigger == SyncTriggers.UntrustedNetwork)
                {
                    Context.AppDataContext.ClientStatus.LastError = ex;
                }
            }
            catch (Exception ex) when (ex.IsNotFoundServiceError())
            {
                if (ex is AggregateException a)
                {
                    // Handle rethrows an AggregateException of the inner exceptions that fail the
                    // predicate. A mixed aggregate therefore leaves this catch instead of yielding
                    // NotFound.
                    a.Flatten().Handle(ExceptionExtensions.IsNotFoundServiceError);
                }

                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.NotFound);
            }
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                // For an account-not-found error, a location URI change is checked first. A
                // trigger different from the current one is returned directly and skips the
                // logout.
                if (IfAccountNotFoundError(ex))
                {
                    var locationResult = await CheckIfLocationUriChanged(exitTrigger).ConfigureAwait(false);
                    if (locationResult != exitTrigger)
                    {
                        return locationResult;
                    }
                }

                if (ex is AggregateException a)
                {
                    a.Flatten().Handle(ExceptionExtensions.IsUnauthorizedServiceError);
                }

                Context.AppDataContext.UserSettings.LoginPrompt = LoginPrompts.Timeout.ToString();
                Context.AppDataContext.AppStatus.LogOut();
                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.LogOut);
            }
            catch (Exception ex) when (ex.IsPreconditionFailedServiceError())
            {
                if (ex is AggregateException a)
                {
                    a.Flatten().Handle(ExceptionExtensions.IsPreconditionFailedServiceError);
                }

                // A failed precondition, like a timeout below, sends the workflow to Idle.
                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.Idle);
            }
            catch (Exception ex) when (ex.IsTimeoutServiceError())
            {
                if (ex is AggregateException a)
                {
                    a.Flatten().Handle(ExceptionExtensions.IsTimeoutServiceError);
                }

                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.Idle);
            }
            catch (Exception ex) when (ex is LocationUriChangeException)
            {
                // A location URI change is resolved by the base helper, and its trigger is
                // returned without further mapping.
                return await HandleLocationUriChange().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other error is stored as LastError and mapped to UntrustedNetwork.
                this.Log().Error(ex, $"Errror on PreSync state Execute");
                Context.AppDataContext.ClientStatus.LastError = ex;
                exitTrigger = TriggersHelpers.UpdateState(exitTrigger, SyncTriggers.UntrustedNetwork);
            }

            return exitTrigger;
        }

        /// <summary>
        /// Maps the previous state to a default: Sync_State or DownSync_State give Sync,
        /// Setup_State gives DownSync, and any other state gives Idle.
        /// </summary>
        private SyncTriggers GetExitTrigger()
        {
            switch (_prevState)
            {
                case SyncStates.Sync_State:
                case SyncStates.DownSync_State:
                    return SyncTriggers.Sync;
                case SyncStates.Setup_State:
                    return SyncTriggers.DownSync;
                default:
                    return SyncTriggers.Idle;
            }
        }
        /// <summary>
        /// Sync_State gives CheckFileUpdates. DownSync_State gives CheckFileUpdates when a folder
        /// was added, otherwise SyncingAfterPause. Any other state gives None.
        /// </summary>
        private SyncingPhases GetSyncingPhases()
        {
            SyncingPhases syncingPhases;
            switch (_prevState)
            {
                case SyncStates.Sync_State:
                    syncingPhases = SyncingPhases.CheckFileUpdates;
                    break;
                case SyncStates.DownSync_State:
                    if(Context.ClientMetadata.GetIsFolderAdded())
                        syncingPhases = SyncingPhases.CheckFileUpdates;
                    else
                        syncingPhases = SyncingPhases.SyncingAfterPause;
                    break;
                default:
                    syncingPhases = SyncingPhases.None;
                    break;
            }

            return syncingPhases;
        }

    }
}
