/*
 * Runs an onboarding screen where the user picks a backed-up device to restore from. On each
 * activation, devices from the devices helper are loaded into a DynamicData source list, which is
 * bound to a read-only collection for the view. Every list change recounts the recoverable devices
 * and takes the first device flagged as selected. That selection drives both a
 * not-enough-disk-space warning and whether the start command is enabled; both compare the
 * device's total usage with the platform's free disk space. Starting stores the chosen repository
 * in the onboarding details and ends the metrics events, while going back ends them differently
 * and shows the add-device screen.
 */
using Caliburn.Micro;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.ViewModels;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.ViewModels;

public class RestoreFromViewModel : ReactiveViewModel,
    IEnableMetricsEventManager,
    ICanSetup
{
    private readonly IFullLogger _logger;

    private readonly SyncDataContext _syncDataContext;
    private readonly AppDataContext _appDataContext;
    private readonly IStoragePlanProvider _planProvider;
    private readonly FeedbackProvider _feedbackProvider;
    private readonly IDevicesHelper _devicesHelper;

    /// <summary>
    /// Holds the device list for this screen; it is changed only through Edit in Initialize, and
    /// its contents reach the view through _avlDevices.
    /// </summary>
    private SourceList<DeviceDescriptionViewModel> _availableDevices = new();

    private int _availableDevicesNumber;
    private int _eligibleDevicesNumber;

    private string _availableDevicesNumberMessage;
    private string _eligibleDevicesNumberMessage;

    private DeviceDescriptionViewModel _selectedDevice;
    private readonly OverrageViewModel _overrageViewModel;
    private StorageViewModel _storageVM;

    private readonly CompositeDisposable _disposables = new();

    /// <summary>
    /// Assigned by the Bind call in the constructor's pipeline, so it is set once that subscription
    /// is in place.
    /// </summary>
    private ReadOnlyObservableCollection<DeviceDescriptionViewModel> _avlDevices;

    private readonly ObservableAsPropertyHelper<bool> _showErrorNotEnoughStorage;
    public bool ShowErrorNotEnoughStorage => _showErrorNotEnoughStorage.Value;

    public ReadOnlyObservableCollection<DeviceDescriptionViewModel>
        AvailableDevices => _avlDevices;

    public int AvailableDevicesNumber
    {
        get => _availableDevicesNumber;
        set
        {
            this.RaiseAndSetIfChanged(ref _availableDevicesNumber, value);
            // The message is formatted again on every assignment, even when RaiseAndSetIfChanged
            // finds the value unchanged.
            AvailableDevicesNumberMessage = string.Format(Strings.RestoreFromVIewDevicesNumber, value);
        }
    }

    public int EligibleDevicesNumber
    {
        get => _eligibleDevicesNumber;
        set
        {
            this.RaiseAndSetIfChanged(ref _eligibleDevicesNumber, value);
            EligibleDevicesNumberMessage = string.Format(Strings.RestoreFromVIewEligibleDevices, value);
        }
    }

    public string AvailableDevicesNumberMessage
    {
        get => _availableDevicesNumberMessage;
        set => this.RaiseAndSetIfChanged(ref _availableDevicesNumberMessage, value);
    }

    public string EligibleDevicesNumberMessage
    {
        get => _eligibleDevicesNumberMessage;
        set => this.RaiseAndSetIfChanged(ref _eligibleDevicesNumberMessage, value);
    }

    public DeviceDescriptionViewModel SelectedDevice
    {
        get => _selectedDevice;
        set => this.RaiseAndSetIfChanged(ref _selectedDevice, value);
    }

    public StorageViewModel Storage => _storageVM;

    /// <summary>
    /// Read from the client status on each get; nothing here raises a change notification when that
    /// status changes.
    /// </summary>
    public string UsedStorage => ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal,
                                    _appDataContext.ClientStatus.UserInfo.TotalUsedSpace);

    public string TotalAvailableStorage => ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal,
                                               _appDataContext.ClientStatus.UserInfo.FreeSpace);

    public OverrageViewModel OverrageViewModel => _overrageViewModel;

    public bool HasUnlimitedStorage => _appDataContext.ClientStatus.CurrentPlanInfo.IsUnlimited;

    public ReactiveCommand<Unit, Unit> StartRestoreCommand { get; }

    public ReactiveCommand<Unit, Unit> BackCommand { get; }

    public RestoreFromViewModel(
        SyncDataContext context,
        IDevicesHelper devicesHelper,
        IPlatform platform,
        OverrageViewModel overrageViewModel,
        IStoragePlanProvider planProvider,
        FeedbackProvider feedbackProvider)
        : base()
    {
        _logger = LogHost.Log(this);
        _syncDataContext = context;
        _devicesHelper = devicesHelper;
        _overrageViewModel = overrageViewModel;
        _appDataContext = _syncDataContext.AppDataContext;
        _planProvider = planProvider;
        _feedbackProvider = feedbackProvider;

        // A DynamicData SourceList emits on list edits, not on item property changes, so toggling
        // IsSelected on a device alone does not run this callback again.
        _availableDevices.Connect()
            .Where(x => x != null)
            .Bind(out _avlDevices)
            .Subscribe(_ =>
            {
                // Initialize adds only recoverable devices, so this count equals the number of
                // items in the list.
                EligibleDevicesNumber = _availableDevices.Items.Count(b => b.IsRecoverable);
                SelectedDevice =
                    _availableDevices.Items
                        .Where(d => d.IsSelected)
                        .FirstOrDefault();
            })
            .DisposeWith(_disposables);

        // The storage view model gets these values once here; nothing in this class updates them
        // afterwards.
        var clientStatus = _appDataContext.ClientStatus;

        _storageVM = new StorageViewModel()
        {
            TotalStorage = clientStatus.UserInfo.AllowedSpace,
            UsedStorage = clientStatus.UserInfo.TotalUsedSpace,
            FreeSpace = clientStatus.UserInfo.FreeSpace,
            HasUnlimitedStorage = clientStatus.CurrentPlanInfo.IsUnlimited
        };

        // Rewrites the storage bar's left label each time the current plan name changes.
        this.WhenAnyValue(x => x._planProvider.CurrentPlanName)
            .Subscribe(x =>
            {
                _storageVM.LeftLabelText = StorageBarHelper.GetLeftLabelText(x);
            });

        // Example: a selected device with 50 GB total usage and 40 GB free disk gives 50 < 40
        // false, so the warning shows. Equal sizes also show it because the test is strict. With
        // no selection the warning stays hidden.
        _showErrorNotEnoughStorage = this.WhenAnyValue(
            x => x.SelectedDevice)
            .Select(x => x != null && !(x.TotalUsage < platform.GetFreeDiskSpace()))
            .ToProperty(this, nameof(ShowErrorNotEnoughStorage), scheduler: null);

        // Enabled only for a recoverable selection with a non-empty repository name whose usage is
        // strictly below free disk space. Whenever the warning above shows, this command is
        // therefore disabled.
        StartRestoreCommand = ReactiveCommand.Create(Start,
            this.WhenAnyValue(
                x => x.SelectedDevice)
            .Select(x => x != null && x.IsRecoverable && !string.IsNullOrEmpty(x.RepositoryName) && (x.TotalUsage < platform.GetFreeDiskSpace())));

        // Sets this screen's texts on the injected overrage view model and hides its upgrade
        // option.
        _overrageViewModel.HeaderText = Strings.OverrageViewRestoreFromViewText;
        _overrageViewModel.SubheaderTextLine1 = Strings.OverrageViewRestoreFromViewSubTextLine1;
        _overrageViewModel.SubheaderTextLine2 = Strings.OverrageViewRestoreFromViewSubTextLine2;
        _overrageViewModel.IsUpgradeOptionVisibile = false;

        BackCommand = ReactiveCommand.Create(Back);
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // Ends the load-time event, which this class reads but does not create.
        this.GetStartEventInfo(MetricsEvent.OnBoardingRestoreLoadTime).End();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // A new restore-screen start event is created on each activation; Start or Back ends it.
        // The drop-screen property marks this screen as where onboarding stopped until Start
        // removes it.
        this.CreateStartEventInfo(MetricsEvent.OnBoardingRestore);
        this.GetStartEventInfo(MetricsEvent.OnBoarding)
            .AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingRestore.Name));

        Initialize();
    }

    private void Initialize()
    {
        IList<DeviceDescriptionViewModel> devices = _devicesHelper.EligibleDevices;
        // Only recoverable devices enter the list, largest total usage first. Each activation
        // replaces the list contents with the helper's current devices.
        _availableDevices.Edit(list =>
        {
            list.Clear();
            list.AddRange(devices.Where(o => o.IsRecoverable).OrderByDescending(o => o.TotalUsage));
        });
        // Counts every device from the helper, recoverable or not, except the two listed device
        // types, so it can be larger than EligibleDevicesNumber.
        AvailableDevicesNumber = devices.Count(x => x.DeviceType != "VZWEB" && x.DeviceType != "VZCLOUDSYNC");
    }

    private async void Start()
    {
        this.CreateSingleEventInfo(MetricsEvent.Restore,
            (MetricsEventProperties.SOURCE, Constants.ONBOARDING));

        // Relies on the start command's condition that SelectedDevice is non-null and has a
        // repository name.
        _appDataContext.OnBoardingDetails.RestoreRepositoryName = SelectedDevice.RepositoryName;
        _appDataContext.OnBoardingDetails.RestoreRepositoryDisplayName = SelectedDevice.DeviceName;
        _appDataContext.OnBoardingDetails.SetStepComplete(StepResult.RestoreFromDevice);

        await Task.CompletedTask;

        // Records add-device as the previous screen and the finished-onboarding constant as the
        // next.
        this.GetStartEventInfo(MetricsEvent.OnBoardingRestore)
            .End((MetricsEventProperties.PREVIOUS_SCREEN, MetricsEvent.OnBoardingAddDevice.Name),
                 (MetricsEventProperties.NEXT_SCREEN, Constants.ONBOARD_FINISHED));

        // Flags that a backup restore was chosen and drops the drop-screen property before ending
        // the onboarding event.
        this.GetStartEventInfo(MetricsEvent.OnBoarding)
            .AddProperty(MetricsEventProperties.RESTORE_BACKUP, true)
            .RemoveProperty(MetricsEventProperties.DROP_SCREEN)
            .End();
    }

    private void Back()
    {
        // Ends the restore-screen event with add-device as both the previous and the next screen.
        this.GetStartEventInfo(MetricsEvent.OnBoardingRestore)
            .End((MetricsEventProperties.PREVIOUS_SCREEN, MetricsEvent.OnBoardingAddDevice.Name),
                 (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name));

        this.GetStartEventInfo(MetricsEvent.OnBoarding)
           .SetOnBoardScreens(string.Empty, MetricsEvent.OnBoardingRestore.Name);

        // Navigates back by showing the add-device view model inside the master conductor window.
        this.ShowConductorWindow<MasterViewModel, AddDeviceViewModel>();
    }
}
