/*
 * The add-device onboarding screen offers four choices: add this device, restore a former device,
 * skip with "not now", or see plans. It records onboarding metrics events as the user moves on.
 * The constructor seeds a storage bar from the context's client status, and keeps the bar's label
 * and unlimited flag in step with the plan provider and the context. Each activation closes the
 * login event, closes the choose-plan event when the user arrives from that screen, and refreshes
 * the device count and restore availability. Each command ends or restarts metrics events before
 * it opens the next conductor window, closes or hides this one, or marks an onboarding step
 * complete.
 */
using Caliburn.Micro;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.ViewModels {

    /// <summary>
    /// Holds four strings that are set once in the constructor and exposed through get-only
    /// properties, so an instance never changes after it is built.
    /// </summary>
    public class FileConflict
    {
        public string FileName { get; }
        public string ConflictedCopyFileName { get; }
        public string FilePath { get; }
        public string RepoName { get; }

        /// <summary>
        /// Each parameter maps to one property: Filename to FileName, CopyFileName to
        /// ConflictedCopyFileName, Path to FilePath and Repo to RepoName.
        /// </summary>
        public FileConflict(string Filename, string CopyFileName, string Path, string Repo)
        {
            FileName = Filename;
            ConflictedCopyFileName = CopyFileName;
            FilePath = Path;
            RepoName = Repo;
        }
    }

    public class AddDeviceViewModel : ReactiveViewModel, IEnableMetricsEventManager, ICanSetup, IEnableLogger
    {
        readonly IDevicesHelper _devicesHelper;
        readonly AppDataContext _context;
        readonly IStoragePlanProvider _planProvider;

        private string _availableDevicesNumberMessage;
        private bool _isBackAllowed;
        private int _deviceCount;
        private StorageViewModel _storageVM;
        private OverrageViewModel _overrageViewModel;
        private bool _hasCompatibleRepositories;
        private bool _isRestoreContent;

        public int DeviceCount
        {
            get => _deviceCount;
            // The message is rebuilt on every assignment, even when the value is unchanged and no
            // change notification is raised; setting 3 formats the localized string with 3 as its
            // argument.
            set
            {
                this.RaiseAndSetIfChanged(ref _deviceCount, value);
                AvailableDevicesNumberMessage = string.Format(Strings.RestoreFromVIewDevicesNumber, value);
            }
        }

        public StorageViewModel Storage => _storageVM;

        public OverrageViewModel OverrageViewModel => _overrageViewModel;

        public bool HasCompatibleRepositories
        {
            get => _hasCompatibleRepositories;
            set => this.RaiseAndSetIfChanged(ref _hasCompatibleRepositories, value);
        }

        public bool IsRestoreContent
        {
            get => _isRestoreContent;
            set => this.RaiseAndSetIfChanged(ref _isRestoreContent, value);
        }

        public string AvailableDevicesNumberMessage
        {
            get => _availableDevicesNumberMessage;
            set => this.RaiseAndSetIfChanged(ref _availableDevicesNumberMessage, value);
        }

        public bool IsBackAllowed
        {
            get => _isBackAllowed;
            set => this.RaiseAndSetIfChanged(ref _isBackAllowed, value);
        }

        public ReactiveCommand<Unit, Unit> AddDeviceCommand { get; }

        public ReactiveCommand<Unit, Unit> RestoreDeviceCommand { get; }

        public ReactiveCommand<Unit, Unit> NotNowCommand { get; }

        public ReactiveCommand<Unit, Unit> SeePlansCommand { get; }

        public AddDeviceViewModel(
            AppDataContext context,
            IDevicesHelper devicesHelper,
            OverrageViewModel overrageViewModel,
            IStoragePlanProvider planProvider)
        {
            _context = context;
            _overrageViewModel = overrageViewModel;
            _planProvider = planProvider;
            _devicesHelper = devicesHelper;
            // Read once from the plan current at construction, and not observed afterwards;
            // OnActivate uses this to gate the restore option.
            IsBackAllowed = planProvider.CurrentUserPlan.IsBackupAllowed;
            // Gives the overrage view model a reference back to this screen.
            _overrageViewModel.ParentWindow = this;

            var clientStatus = _context.ClientStatus;
            _storageVM = new StorageViewModel();

            // Total and used space are copied once here; unlike the label and the unlimited flag
            // below, they are not updated later.
            _storageVM.TotalStorage = clientStatus.UserInfo.AllowedSpace;
            _storageVM.UsedStorage = clientStatus.UserInfo.TotalUsedSpace;

            // Set up subscriptions for storage text updates
            this.WhenAnyValue(x => x._planProvider.CurrentPlanName)
                .Subscribe(x =>
                {
                    // WhenAnyValue emits the current plan name as soon as it is subscribed, so the
                    // label is set during construction and again on each reported change of the
                    // name.
                    _storageVM.LeftLabelText = StorageBarHelper.GetLeftLabelText(x);
                });

            // The property chain is observed as a whole, so the flag is pushed again if
            // ClientStatus or CurrentPlanInfo is replaced, not only when IsUnlimited itself
            // changes.
            this.WhenAnyValue(x => x._context.ClientStatus.CurrentPlanInfo.IsUnlimited)
                .Subscribe(x => _storageVM.HasUnlimitedStorage = x);

            NotNowCommand = ReactiveCommand.Create(NotNow);
            AddDeviceCommand = ReactiveCommand.Create(AddThisDevice);
            RestoreDeviceCommand = ReactiveCommand.Create(RestoreDevice);
            // Only this command is asynchronous; its results are delivered on the UI thread
            // through the main-thread scheduler.
            SeePlansCommand = ReactiveCommand.CreateFromTask(SeePlansCommandImpl, outputScheduler: RxApp.MainThreadScheduler);

            CanHide = true;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // End of module load time
            this.GetStartEventInfo(MetricsEvent.OnBoardingAddDeviceLoadTime).End();

            this.Log().Info("AddDeviceView Loaded");
        }

        /// <summary>
        /// Order matters here: the onboarding event's CurrentScreen and PreviousScreen are read for
        /// the login and choose-plan events before SetOnBoardScreens shifts them to point at this
        /// screen.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            // Set or start event
            var obStartEvent = this.GetOrCreateStartEventInfo(MetricsEvent.OnBoarding);

            // Start new event to capture new OB flow
            this.CreateStartEventInfo(MetricsEvent.OnBoardingAddDevice);

            // Add properties received from previous screen
            obStartEvent.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingAddDevice.Name));

            // End of the login event
            this.GetStartEventInfo(MetricsEvent.Login)
                .End(
                (MetricsEventProperties.PREVIOUS_SCREEN, obStartEvent.PreviousScreen),
                (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name),
                (MetricsEventProperties.REASON, _context.UserSettings.LoginPrompt.ToString()!),
                (MetricsEventProperties.AUTH_MODE, _context.NetworkConfig.Carriers.AuthMode)
                );

            // Capture On boarding flow for new plan
            if (obStartEvent.CurrentScreen == MetricsEvent.OnBoardingChoosePlan.Name
                && !_context.UserSettings.OnBoardingStatus.IsCompleted())
            {
                // Runs only when the previous onboarding screen was plan choice and onboarding is
                // not yet complete; it records the plan code from the authentication details.
                this.GetStartEventInfo(MetricsEvent.OnBoardingChoosePlan)
                    .AddProperty(MetricsEventProperties.NEW_PLAN_CODE, _context.AuthenticationDetails.PlanCode)
                    .End(
                        (MetricsEventProperties.PREVIOUS_SCREEN, obStartEvent.PreviousScreen),
                    (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name)
                    );
            }

            // Set previous and next screen
            obStartEvent.SetOnBoardScreens(obStartEvent.CurrentScreen,
                    MetricsEvent.OnBoardingAddDevice.Name);

            // Refreshed on every activation. Restore is offered only when recoverable devices
            // exist and the plan captured at construction allows backup.
            DeviceCount = _devicesHelper.DevicesCount;
            HasCompatibleRepositories = _devicesHelper.HasRecoverableDevices && IsBackAllowed;
        }

        /// <summary>
        /// Closes the add-device event with onboarding marked as finished. It then removes
        /// DROP_SCREEN from the onboarding event so the drop-off is not recorded, and ends that
        /// event with ADD_DEVICE false.
        /// </summary>
        private void NotNow()
        {
            // End event captures on board complete
            this.GetStartEventInfo(MetricsEvent.OnBoardingAddDevice)
                .End(
                    (MetricsEventProperties.PREVIOUS_SCREEN,
                        this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen),
                    (MetricsEventProperties.NEXT_SCREEN, Constants.ONBOARD_FINISHED)
                    );

            // End the onboarding event without adding a device
            this.GetStartEventInfo(MetricsEvent.OnBoarding)
                .RemoveProperty(MetricsEventProperties.DROP_SCREEN)
                .End((MetricsEventProperties.ADD_DEVICE, false));

            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.DeviceTypeAndName);

            // On Windows the screen is closed, on other platforms it is hidden; CanHide was set
            // true in the constructor.
            if (PlatformHelper.IsRunningOnWindows())
            {
                // The close is requested without awaiting it, so the method returns before the
                // close finishes.
                this.TryCloseAsync();
            }
            else
            {
                this.TryHide();
            }
        }

        /// <summary>
        /// Restarts the load-time event for the device-name screen so its timing starts here. It
        /// ends the add-device event with the device-name screen as next, then opens that screen
        /// inside the master conductor.
        /// </summary>
        private void AddThisDevice()
        {
            var addDeviceStartEvent = this.GetStartEventInfo(MetricsEvent.OnBoardingAddDevice);

            // Start of the new Module loading performance measure
            // Check DeviceNameViewModel
            this.DeleteAndCreateStartEventInfo(MetricsEvent.OnBoardingChooseDeviceNameLoadTime);

            // End of the prev view performance measures, aka AddDeviceView
            var previousScreen = this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen;
            addDeviceStartEvent.End(
                (MetricsEventProperties.PREVIOUS_SCREEN, previousScreen),
                (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingChooseDeviceName.Name)
                );

            this.ShowConductorWindow<MasterViewModel, DeviceNameViewModel>();
        }

        private void RestoreDevice()
        {
            // Only the restore load-time event is restarted here; the add-device event is left
            // running, unlike in AddThisDevice.
            this.DeleteAndCreateStartEventInfo(MetricsEvent.OnBoardingRestoreLoadTime);
            this.ShowConductorWindow<MasterViewModel, RestoreFromViewModel>();
        }


        /// <summary>
        /// An exception thrown by the plans dialog is observed by the command, and the rest of
        /// this method does not run.
        /// </summary>
        private async Task SeePlansCommandImpl()
        {
            Splat.LogHost.Log(this).Info("Presenting plans to users [See Plans]. " + GetType().Name);
            // The close is requested without awaiting it, and the plans dialog is presented right
            // away. The ChoosePlan step is marked complete only after the dialog's task finishes.
            this.TryCloseAsync();
            await _planProvider.PresentPlansForChangePlanAsync();
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.ChoosePlan);
        }
    }
}
