/*
 * Ends the sync session and maps the trigger that led here to the next one. Execute stops the
 * watcher and status server, shuts down hydration, dehydration and the virtual filesystem, stops
 * local backup for some triggers, uninitializes file-level progress and shuts the context down.
 * Unless a new storage plan was selected, it also removes the desktop shortcut and, on Windows,
 * clears the devices folder. A switch then closes windows, clears authentication or unloads user
 * settings as each trigger needs, for example turning LogOut into ShowLoginPage.
 */
using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Defines an shutdown implementation for syncing
    /// </summary>
    /// <seealso cref="SyncStateAbstract" />
    /// <seealso cref="ISyncState" />
    public class SyncShutdownState : SyncStateAbstract
    {
        private readonly IDehydrationService _dehydrationService;

        private readonly IHydrationService _hydrationService;
        private readonly IStoragePlanProvider _plansProvider;
        private readonly IFileLevelProgressService _fileLevelProgressService;
        private readonly IPlatform _platform;



        /// <summary>
        /// Initializes a new instance of the <see cref="SyncShutdownState"/> class.
        /// </summary>
        /// <param name="dehydrationService"></param>
        /// <param name="hydrationService"></param>
        /// <param name="plansProvider"></param>
        /// <param name="fileLevelProgressService"></param>
        /// <param name="platform"></param>
        public SyncShutdownState(IDehydrationService dehydrationService, IHydrationService hydrationService,
                IStoragePlanProvider plansProvider,
                IFileLevelProgressService fileLevelProgressService, IPlatform platform) : base(SyncStates.ShuttingDownState, null, null)
        {
            _dehydrationService = dehydrationService;
            _hydrationService = hydrationService;
            _plansProvider = plansProvider;
            _fileLevelProgressService = fileLevelProgressService;
            _platform = platform;
        }

        /// <summary>
        /// Executes this sync state implementation.
        /// </summary>
        /// <returns>Returns next sync trigger.</returns>
        public override async Task<SyncTriggers> Execute()
        {
            Context.Watcher.Stop();
            // The field is nulled after disposal, so a repeat shutdown does not dispose it twice.
            if (_statusServer != null)
            {
                _statusServer.Dispose();
                _statusServer = null;
            }

            // Hydration, dehydration and the filesystem are stopped before local backup and the
            // context are shut down.
            await VfsShutdown().ConfigureAwait(false);

            // Local backup is stopped only for upgrade, logout, provider change and leaving tool
            // settings; Exit and AuthenticationChanges leave it running.
            if (Trigger == SyncTriggers.UpgradeTrigger || Trigger == SyncTriggers.LogOut || Trigger == SyncTriggers.ChangeProvider || Trigger == SyncTriggers.ExitToolSettings)
            {
                await Context.VirtualFilesystem.LocalBackUpStop().ConfigureAwait(false);
            }
            _fileLevelProgressService.UnInitialize();

            Context.Shutdown();

            // When a new storage plan was selected, the desktop shortcut and the Windows devices
            // folder are kept.
            if (!_plansProvider.HasNewPlanSelected)
            {
                _platform.RemoveDesktopShortcut();
                if (PlatformHelper.IsRunningOnWindows())
                {
                    ClearDevicesFolder();
                }
            }

            Context.Platform.RefreshShellFolderWindows(false);

            SyncTriggers nextTrigger;
            // All cleanup above has already run by the time the trigger is mapped, so an unhandled
            // trigger throws NotImplementedException after the session is down.
            switch (this.Trigger)
            {
                case SyncTriggers.UpgradeTrigger:
                    nextTrigger = SyncTriggers.ExitApplication;
                    Context.AppDataContext.UnloadUserSettings();
                    break;
                case SyncTriggers.LogOut:
                    // Logout is the only path that closes every conductor window; the other paths
                    // close just the MasterViewModel conductor.
                    CloseAllConductorWindows();
                    CloseAllScreens();
                    await Context.ClearAuthenticationDetails().ConfigureAwait(false);
                    nextTrigger = SyncTriggers.ShowLoginPage;
                    Context.AppDataContext.UnloadUserSettings();
                    break;
                case SyncTriggers.AuthenticationChanges:
                    this.TryCloseConductor<MasterViewModel>();
                    // Authentication is cleared here, but the app returns to the main page rather
                    // than the login page.
                    await Context.ClearAuthenticationDetails().ConfigureAwait(false);
                    nextTrigger = SyncTriggers.ShowMainPage;
                    Context.AppDataContext.UnloadUserSettings();
                    break;
                case SyncTriggers.ExitToolSettings:
                    this.TryCloseConductor<MasterViewModel>();
                    CloseAllScreens();
                    nextTrigger = SyncTriggers.ShowToolSettingsPage;
                    Context.AppDataContext.UnloadUserSettings();
                    break;
                // Exit is the only path that keeps the user settings loaded.
                case SyncTriggers.Exit:
                    this.TryCloseConductor<MasterViewModel>();
                    CloseAllScreens();
                    nextTrigger = SyncTriggers.QuitApplication;
                    break;
                case SyncTriggers.ChangeProvider:
                    this.TryCloseConductor<MasterViewModel>();
                    CloseAllScreens();
                    nextTrigger = SyncTriggers.ShowLoginPage;
                    Context.AppDataContext.UnloadUserSettings();
                    break;
                default:
                    throw new NotImplementedException($"{Trigger} handled not implemented");
            }
            return nextTrigger;
        }

        /// <summary>
        /// Shuts down hydration, dehydration and the virtual file system.
        /// </summary>
        private async Task VfsShutdown()
        {
            // Marked uninitialized first; hydration is awaited, dehydration stopped synchronously,
            // and only then is the filesystem stopped.
            Context.ClientStatus.VfsInitialized = false;
            await _hydrationService.Shutdown().ConfigureAwait(false);
            _dehydrationService.Shutdown();
            await Context.VirtualFilesystem.Stop().ConfigureAwait(false);
        }
    }
}
