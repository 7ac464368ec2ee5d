/*
 * Runs the initialization step of the sync state machine: it clears device registries, resolves
 * the application-data and devices folders, initializes the shared sync Context with them, and
 * enables sync roots when a new plan has been selected. Execute returns a SyncTriggers value that
 * picks the next state: FileInitialization for a plan with features, NoFeaturesPlan for a
 * contacts-only plan, or a failure trigger chosen by the kind of exception caught. The work runs
 * in a fixed order. The context is set up first, then the plan change is completed, and only after
 * that is the file-level progress service initialized.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Helpers;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Welletec.Cloud.Net;
using Splat;
using System.Runtime.InteropServices;
using ExceptionExtensions = Welletec.Cloud.Net.ExceptionExtensions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The injected services are stored once at construction and reused on each Execute call;
    /// everything else is read from and written to the shared Context supplied by the base class.
    /// </summary>
    public class SyncInitializationState : SyncStateAbstract, IEnableMetricsEventManager
    {
        private readonly IStoragePlanProvider _plansProvider;
        private readonly IDevicesHelper _devicesHelper;
        private readonly IUserPreferencesServices _userPreferencesServices;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private readonly IReportHandler _reportHandler;
        private readonly IUpstreamLimitEnforcer _syncLimits;
        private readonly IFileLevelProgressService _fileLevelProgressService;
        public SyncInitializationState(IStoragePlanProvider plansProvider,
                                       IDevicesHelper devicesHelper,
                                       IUserPreferencesServices userPreferencesServices,
                                       IReportHandler reportHandler,
                                       IUpstreamLimiter upstreamLimiter,
                                       IUpstreamLimitEnforcer syncLimits,
                                       IFileLevelProgressService fileLevelProgressService) :
            base(SyncStates.Initialization)
        {
            _plansProvider = plansProvider;
            _devicesHelper = devicesHelper;
            _userPreferencesServices = userPreferencesServices;
            _upstreamLimiter = upstreamLimiter;
            _reportHandler = reportHandler;
            _syncLimits = syncLimits;
            _fileLevelProgressService = fileLevelProgressService;
        }

        /// <summary>
        /// Execute the SyncInitialization State.
        /// </summary>
        public override async Task<SyncTriggers> Execute()
        {
            // Captured before the try so the cancellation filter can test the login token; an
            // OperationCanceledException from any other token skips that handler and falls through
            // to the later filters.
            var stateCancellationToken = Context.LogInCancellationToken;
            // Starting value of the trigger. It is also what gets returned when a
            // precondition-failed error is caught, because that handler leaves it unchanged.
            var exitTrigger = SyncTriggers.FileInitialization;
            try
            {
                //We are synching again now, we need to clear the devices registries
                _devicesHelper.Clear();

                if (SyncDebugViewModel.IsEnabled) //this is if sync mode is enabled from settings UI -> turns off previous in case unsynced changes
                    Locator.Current.GetService<IWindowViewManager>().DisplayConductorViewFor<SyncDebugMasterViewModel, SyncDebugViewModel>();

                // Computed once and reused for four things: the sync-roots features flag, the view
                // switch, the progress-service guard and the final trigger.
                bool hasNoFeatures = _plansProvider.CurrentUserPlan.IsContactsOnly;

                //Workaround for WELLETEC-4579
                if (false == _plansProvider.HasNewPlanSelected && !String.IsNullOrEmpty(Context.AppDataContext.UserSettings.DevicesFolderPath))
                {
                    // Runs only when no new plan is selected and a devices path is already saved,
                    // so a first run with an empty path skips the cleanup.
                    Context.VirtualFilesystem.ClearStaleRegistryEntry();
                    ClearDevicesFolder();
                }

                // On Windows the path is fixed regardless of the selection
                await SetupSyncDataContext().ConfigureAwait(false);
                // Published after SetupSyncDataContext has initialized the Context and the
                // preference and limiter services.
                _reportHandler.PublishReport();
                if (_plansProvider.HasNewPlanSelected)
                {
                    // Inverse of the contacts-only flag; for example, a contacts-only plan gives
                    // hasNoFeatures true, so EnableSyncRoots receives false.
                    var usingFeatures = hasNoFeatures == false;
                    await Context.ClientMetadata
                                 .EnableSyncRoots(Context.AppDataContext.ClientInfo.BackupRepositoryName,
                                                  usingFeatures)
                                 .ConfigureAwait(false);
                }

                if (hasNoFeatures)
                {
                    // Contacts-only path: shows the no-transition view, removes the onboarding
                    // metrics event and ends the post-login-steps event.
                    this.DisplayConductorViewFor<MasterViewModel, NoTransitionViewModel>();
                    this.Remove(this.GetStartEventInfo(MetricsEvent.OnBoarding));
                    this.GetStartEventInfo(MetricsEvent.PostLoginSteps).End();
                }

                // HasNewPlanSelected is read twice above, before this call completes the plan
                // change.
                _plansProvider.CompletePlanChange();

                // Initialize the FileLeveProgressService now that
                // plan has been completely changed. 
                if (hasNoFeatures==false) {
                    // Skipped for contacts-only plans, which leave the service uninitialized.
                    await _fileLevelProgressService.Initialize();
                }

                // Example: for a contacts-only plan this yields NoFeaturesPlan; for any other plan
                // it stays FileInitialization.
                exitTrigger = hasNoFeatures ? SyncTriggers.NoFeaturesPlan : SyncTriggers.FileInitialization;
            }
            catch (OperationCanceledException _) when (stateCancellationToken.IsCancellationRequested)
            {
                // Only cancellation of the login token lands here, and it requests a full sync.
                exitTrigger = SyncTriggers.FullSyncRequested;
            }
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsUnauthorizedServiceError());
                // Stores the expired-credentials reason, as the enum's name string, for the login
                // prompt.
                Context.AppDataContext.UserSettings.LoginPrompt =
                    LoginPrompts.LogoutReason_ExpiredCredentials.ToString();

                exitTrigger = exitTrigger.UpdateState(SyncTriggers.Unauthorized);
            }
            catch (Exception ex) when (ex.IsTrustFailureError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => true);

                // When pins have expired, a trust failure is treated as Unauthorized; otherwise it
                // counts as a communication failure. The exception is recorded as LastError only
                // in the second case.
                exitTrigger = Context.AppDataContext.KeyPinningValidator.HasExpiredPins()
                                  ? exitTrigger.UpdateState(SyncTriggers.Unauthorized)
                                  : exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);

                if (exitTrigger == SyncTriggers.CommunicationFailure)
                {
                    Context.ClientStatus.LastError = ex;
                }
            }
            catch (Exception ex) when (ex.IsPreconditionFailedServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsPreconditionFailedServiceError());
            }
            catch (Exception ex) when (ex.IsTimeoutServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsTimeoutServiceError());
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);
            }
            catch (Exception ex)
            {
                // Any other exception is logged, recorded as LastError and mapped to
                // CommunicationFailure.
                this.Log().Error(ex, "Exception occurred while performing SyncInitializationState. Switching to Parked");
                Context.ClientStatus.LastError = ex;
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);
            }

            return exitTrigger;
        }

        /// <summary>
        /// Order matters. The app-data folder is created first, then the devices path is resolved
        /// and saved to settings, and both paths are then passed to Context.Initialize. The
        /// preference and limiter services are initialized last.
        /// </summary>
        private async Task SetupSyncDataContext()
        {
            var applicationDataPath = InitApplicationDataPath();
            var devicesPath = InitializeDevicesPath();
            await Context.Initialize(devicesPath, applicationDataPath, _syncLimits).ConfigureAwait(false);
            _userPreferencesServices.Init();
            _upstreamLimiter.Init();
        }

        /// <summary>
        /// Reads DevicesFolderPath after SetupDevicesFolder has written it, so the caller gets the
        /// resolved path, not the one stored before the call.
        /// </summary>
        private string? InitializeDevicesPath()
        {
            var userSettings = Context.AppDataContext.UserSettings;
            SetupDevicesFolder();
            return userSettings.DevicesFolderPath;
        }

        private string InitApplicationDataPath()
        {
            string applicationDataPath = CrossSolutionSettings.AppDataPath;
            // CreateDirectory does nothing when the folder already exists, so repeated runs don't
            // fail here.
            Directory.CreateDirectory(applicationDataPath);
            return applicationDataPath;
        }

        private void SetupDevicesFolder()
        {
            var devicesFolderPath = Context.AppDataContext.UserSettings.DevicesFolderPath;
            // On Windows a saved path that still exists is kept; an empty or missing one is
            // replaced by the user's default devices path.
            if (PlatformHelper.IsRunningOnWindows()) //Windows
            {
                if (String.IsNullOrEmpty(devicesFolderPath) || !Directory.Exists(devicesFolderPath))
                {
                    //WELLETEC-5179 Default path is assigned to Desktop
                    devicesFolderPath = Context.AppDataContext.ClientInfo.GetUserAvailableDefaultDevicesPath();

                    // With the projected file system enabled, the default folder is created up
                    // front and Explorer moves into it are forced to copies.
                    if (ClientInfo.Instance.ProjectedFileSystemEnabled)
                    {
                        Directory.CreateDirectory(devicesFolderPath);
                        Context.Platform.ForceExplorerMoveAsCopy(devicesFolderPath);
                    }
                }
            }
            else
            {
                // macOS is fixed path
                devicesFolderPath = Context.AppDataContext.ClientInfo.UserDirectoryPath + "/Library/CloudStorage/JaltaDex-JaltaDex";
            }

            // Writes back whichever path was chosen. On macOS this always overwrites the saved
            // value with the fixed path under the user directory.
            Context.AppDataContext.UserSettings.DevicesFolderPath = devicesFolderPath;
        }
    }
}
