/*
 * Runs the add-device onboarding step and returns the trigger that picks the sync machine's next
 * state. Execute clears the device status and disables settings. Then, only when the plan can be
 * changed, it calls AddDevice, which shows either the add-device or the device-name view, waits on
 * the shared onboarding awaiter, and maps the resulting StepResult to a trigger and to onboarding
 * and device statuses. Execute then handles plans without backup, completes the plan change, shows
 * the master view and clears the devices helper. Exceptions become triggers instead of escaping,
 * and a precondition-failed error leaves the trigger unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Keeps only injected collaborators in readonly fields; every status it changes lives on the
    /// shared SyncDataContext.
    /// </summary>
    public class AddDeviceSetup : IEnableMetricsEventManager,  IEnableLogger
    {
        readonly IStoragePlanProvider _plansProvider;
        readonly ClientInfo _clientInfo;
        readonly IDevicesHelper _devicesHelper;
        readonly IWindowViewManager _windowManager;
        readonly SyncDataContext _syncDataContext;
        readonly ToolbarManager _toolbarManager;

        public AddDeviceSetup(SyncDataContext syncDataContext,
            IWindowViewManager windowManager,
            IStoragePlanProvider plansProvider,
            ClientInfo clientInfo,
            IDevicesHelper devicesHelper,
            ToolbarManager toolbarManager)
        {
            _syncDataContext = syncDataContext;
            _plansProvider = plansProvider;
            _clientInfo = clientInfo;
            _devicesHelper = devicesHelper;
            _windowManager = windowManager;
            _toolbarManager = toolbarManager;
        }

        public async Task<SyncTriggers> Execute(SyncTriggers defaultExitTrigger)
        {
            // Captured before the try so the cancellation filter checks the login token; a
            // cancellation from any other source misses that filter and is handled by a later
            // catch.
            var token = _syncDataContext.LogInCancellationToken;
            _syncDataContext.SyncProgress.SyncingPhase = SyncingPhases.None;
            _syncDataContext.ClientStatus.DeviceStatus = DeviceStatus.Unknown;
            // Settings stay disabled after this step unless the no-backup branch below turns them
            // back on.
            _syncDataContext.ClientStatus.IsSettingsEnabled = false;

            var exitTrigger = defaultExitTrigger;

            try
            {
                // When the plan cannot be changed, AddDevice is skipped and the default trigger
                // stands.
                exitTrigger = _plansProvider.CanUserChangePlan
                    ? await AddDevice(exitTrigger).ConfigureAwait(false)
                    : defaultExitTrigger;

                // When the device step was skipped and onboarding has not started, the toolbar is
                // shown here; on the AddDevice path it is shown only after a device was added.
                if (!_plansProvider.CanUserChangePlan &&
                    _syncDataContext.AppDataContext.UserSettings.OnBoardingStatus == OnBoardingStatus.Unknown)
                {
                    _toolbarManager.ShowToolbar();
                }

                // Runs after AddDevice, so for plans without backup it overwrites the onboarding
                // and device statuses AddDevice just wrote with Complete and Completed.
                if (!_plansProvider.CurrentUserPlan.IsBackupAllowed)
                {
                    //Remove if the currentplan is not backup allowed
                    await _syncDataContext.ClientMetadata.RemoveAllSyncRoots(_clientInfo.BackupRepositoryName)
                        .ConfigureAwait(false);
                    _syncDataContext.ClientStatus.IsSettingsEnabled = true;
                    _syncDataContext.AppDataContext.UserSettings.OnBoardingStatus = OnBoardingStatus.Complete;
                    _syncDataContext.ClientStatus.DeviceStatus = DeviceStatus.Completed;
                }

                // Reached on every path that does not throw, including when AddDevice returned
                // Exit or LogOut.
                _plansProvider.CompletePlanChange();

                _windowManager.DisplayConductorViewFor<MasterViewModel, NoTransitionViewModel>();

                _devicesHelper.Clear();

            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Cancellation of the login token replaces any trigger with Exit.
                exitTrigger = SyncTriggers.Exit;
            }
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(ExceptionExtensions.IsUnauthorizedServiceError);

                _syncDataContext.AppDataContext.UserSettings.LoginPrompt = LoginPrompts.SignIn.ToString();

                // Unauthorized errors set the sign-in prompt and move the machine towards
                // LogOut.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.LogOut);
            }
            catch (Exception ex) when (ex.IsTrustFailureError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => true);
                // Expired key pins lead toward WindowsUpdateIsRequired and other trust failures
                // toward Failed; LastError is stored only when the result equals Failed.
                exitTrigger =  _syncDataContext.AppDataContext.KeyPinningValidator.HasExpiredPins()
                    ? exitTrigger.UpdateState(SyncTriggers.WindowsUpdateIsRequired)
                    : exitTrigger.UpdateState(SyncTriggers.Failed);
                if (exitTrigger == SyncTriggers.Failed)
                {
                    _syncDataContext.ClientStatus.LastError = ex;
                }
            }
            catch (Exception ex) when (ex.IsPreconditionFailedServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(ExceptionExtensions.IsPreconditionFailedServiceError);
            }
            catch (Exception ex) when (ex.IsTimeoutServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(ExceptionExtensions.IsTimeoutServiceError);
                // Timeouts move toward Failed without recording LastError, unlike the catch-all
                // below.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.Failed);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while performing MappingSetupState. Switching to Parked");
                // Any unmatched exception, including a cancellation not tied to the login token,
                // is stored as LastError and moves the trigger toward Failed.
                _syncDataContext.ClientStatus.LastError = ex;
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.Failed);
            }
            return exitTrigger;
        }
        /// <summary>
        /// Shows the onboarding view that the current status calls for and turns its result into
        /// the next trigger. Example: status is Unknown and the user picks restore, so
        /// AddDeviceViewModel is shown and the awaiter returns RestoreFromDevice. hasDeviceAdded
        /// stays false, the switch returns RestoreRequired, and both statuses are derived from
        /// RestoreFromDevice.
        /// </summary>
        async Task<SyncTriggers> AddDevice(SyncTriggers nextTrigger)
        {
            // Starts as Completed so that, when a device already exists or no view is shown, the
            // switch clears RestoreResult and the statuses are derived from Completed.
            var completionStep = StepResult.Completed;
            var token = _syncDataContext.LogInCancellationToken;
            var addDeviceCompleted = IsAddDeviceCompleted();
            var hasDeviceAdded = false;

            if (!addDeviceCompleted)
            {
                await _devicesHelper.InitializeAsync();
                var addDeviceViewRequired = false;

                // Unknown status gets the add-device view, and Complete with backup allowed gets
                // the device-name view; any other combination shows nothing and leaves
                // completionStep at Completed.
                if (_syncDataContext.AppDataContext.UserSettings.OnBoardingStatus == OnBoardingStatus.Unknown)
                {
                    _windowManager
                        .DisplayConductorViewFor<MasterViewModel, AddDeviceViewModel>();
                    addDeviceViewRequired = true;
                }
                else if (_syncDataContext.AppDataContext.UserSettings.OnBoardingStatus == OnBoardingStatus.Complete &&
                         _plansProvider.CurrentUserPlan.IsBackupAllowed)
                {
                    _windowManager
                        .DisplayConductorViewFor<MasterViewModel, DeviceNameViewModel>();
                    addDeviceViewRequired = true;
                }

                if (addDeviceViewRequired)
                {
                    // Waits for the shown view's StepResult through the shared onboarding awaiter,
                    // which is given the login token.
                    completionStep = await _syncDataContext.AppDataContext.OnBoardingDetails
                    .GetOnBoardingStepAwaiter(token)
                    .ConfigureAwait(false);
                    // Skip does not count as an added device, so the toolbar is not shown for it
                    // below.
                    hasDeviceAdded = completionStep is StepResult.Completed or StepResult.Success;
                }
            }
            else
            {
                this.Remove(this.GetStartEventInfo(MetricsEvent.OnBoarding));
            }
            //signout or quit
            if (_syncDataContext.AppCancellationToken.IsCancellationRequested || _syncDataContext.AppDataContext.AppStatus.IsTerminating)
            {
                // App cancellation or termination overrides whatever the view returned, so the
                // switch yields Exit.
                completionStep = StepResult.Quit;
            }

            // StepResult values not listed here leave nextTrigger as it was passed in.
            switch (completionStep)
            {
                case StepResult.Skip:
                case StepResult.Completed:
                case StepResult.Success:
                    _syncDataContext.ClientStatus.RestoreResult = null;
                    break;
                case StepResult.Quit:
                    nextTrigger = SyncTriggers.Exit;
                    break;
                case StepResult.RestoreFromDevice:
                    nextTrigger = SyncTriggers.RestoreRequired;
                    break;
                case StepResult.SignOut:
                case StepResult.Exception:
                    nextTrigger = SyncTriggers.LogOut;
                    break;
            }
            // Written on every path, including an already-added device, from completionStep
            // through its mapping extensions.
            _syncDataContext.AppDataContext.UserSettings.OnBoardingStatus = completionStep.GetOnBoardingStatus();
            _syncDataContext.ClientStatus.DeviceStatus = completionStep.GetAddDeviceStatus();
            if (hasDeviceAdded)
            {
                _toolbarManager.ShowToolbar();
            }
            return nextTrigger;
        }
        
        /// <summary>
        /// A device counts as added when any active sync root belongs to the backup repository.
        /// </summary>
        bool IsAddDeviceCompleted() => _syncDataContext.ClientMetadata.GetSyncRoots((s) => s.Active && s.RepositoryName == _clientInfo.BackupRepositoryName).Any();
    }
}
