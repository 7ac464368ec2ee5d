/*
 * Drives the My Devices settings screen, which lists the account's devices with their used
 * storage, a multi-segment storage bar and a per-device Download All action. The constructor wires
 * reactive pipelines. A keyed SourceCache feeds a sorted bound DeviceList, a sync-state stream
 * derives IsbackedUp, and a download-status stream rewrites each row's DownloadAll state.
 * OnActivate fetches devices from DeviceStorageCalculator, sets their initial DownloadAll state,
 * then hands them to InitializeDevices to build colours, counts and the bar. Every later change to
 * the rows is pushed through UpdateCache, which replaces the cache contents so the sorted list is
 * rebuilt.
 */
using System;
using Serilog;
using Caliburn.Micro;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using SharedModel = Welletec.Cloud.SharedModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading;
using System.Reactive.Threading.Tasks;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData.Binding;
using DynamicData;
using ReactiveUI;
using SharedModelAbs = Welletec.Cloud.Abstractions;
using SharedModelNetwork = Welletec.Cloud.SharedModel.ViewModels.Helpers;

namespace Welletec.Cloud.UI.ViewModels;

/// <summary>
/// View model for the __My Devices__ which displays the allowed storage.
/// </summary>
public class MyDevicesViewModel : ReactiveViewModel, IEnableMetricsEventManager, IEnableLogger
{
    private readonly IPlatform _platform;
    protected readonly SyncDataContext _syncDataContext;
    private readonly DeviceStorageCalculator _deviceStorageCalculator;
    /// <summary>
    /// Owns every subscription made in the constructor so the pipelines can be released together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private readonly IWindowViewManager _windowManager;

    /// <summary>
    /// Keyed by "(Name DeviceName)", so two entries with the same Name and DeviceName share one
    /// slot and the later one replaces the earlier.
    /// </summary>
    private SourceCache<DeviceViewModel, string> _deviceListCache;
    private long _planStorage;
    private int _deviceCount;
    private int _selectedDevicePosition;
    private string _deviceCountDisplayText;
    private bool _isCloudStoragePresent;
    private bool _isLoadingDevices;
    private string _cloudStoragePresentText;
    private int _folderCount;
    private bool _isUnlimitedStorage;
    private List<StorageBarModel> _storageBarValues;
    private bool _isMultiColorNeeded;
    private ColorPartitionMode _colorPartition;
    private string _selectedFolderCountDescription;
    private string _storageBarLeftLabelText;
    private double _totalStorage;
    private Dictionary<string, double> _storageDevicewiseList;
    private string _planName;
    private SharedModelAbs.ToastNotificationType _toastMsgType;
    private string _toastMsgTitle;
    private bool _showToastNotification;
    private string _toastMsgDesc;
    private bool _showButtonProperty;
    private string _buttonContentProperty;

    /// <summary>
    /// Takes the row's DeviceViewModel and either starts the download-all flow or, for the row
    /// already downloading, cancels it.
    /// </summary>
    public ReactiveCommand<DeviceViewModel, Unit> DownloadAllCommand { get; }

    /// <summary>
    /// Shared application state read throughout, including ClientStatus, DownloadStatus and
    /// SelectedDownloadDevice.
    /// </summary>
    public readonly AppDataContext Context;
    public SharedModelAbs.ToastNotificationType ToastMsgType
    {
        get => _toastMsgType;
        set => this.RaiseAndSetIfChanged(ref _toastMsgType, value);
    }
    public string ToastMsgTitle
    {
        get => _toastMsgTitle;
        set => this.RaiseAndSetIfChanged(ref _toastMsgTitle, value);
    }
    public string ToastMsgDesc
    {
        get => _toastMsgDesc;
        set => this.RaiseAndSetIfChanged(ref _toastMsgDesc, value);
    }
    public bool ShowToastNotification
    {
        get => _showToastNotification;
        set => this.RaiseAndSetIfChanged(ref _showToastNotification, value);
    }

    public bool ShowButtonProperty
    {
        get => _showButtonProperty;
        set => this.RaiseAndSetIfChanged(ref _showButtonProperty, value);
    }

    public string ButtonContentProperty
    {
        get => _buttonContentProperty;
        set => this.RaiseAndSetIfChanged(ref _buttonContentProperty, value);
    }

    /// <summary>
    /// Gets list of devices to display in the collection.
    /// </summary>
    private ReadOnlyObservableCollection<DeviceViewModel> _deviceList;

    /// <summary>
    /// Bound to the action button on the toast, which is shown only after a cancelled download and
    /// opens the downloads folder.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ButtonCommandProperty { get; private set; }
    /// <summary>
    /// Gets or sets selected position in device collection.
    /// </summary>
    public int SelectedDevicePosition
    {
        get => _selectedDevicePosition;
        set
        {
            // Set from an IndexOf lookup on the sorted list, so it can become -1 when the selected
            // download device is not in the list.
            this.RaiseAndSetIfChanged(ref _selectedDevicePosition, value);
        }
    }
    /// <summary>
    /// Gets collection of devices.
    /// </summary>
    public ReadOnlyObservableCollection<DeviceViewModel> DeviceList => _deviceList;

    /// <summary>
    /// Gets or sets total allocated storage in a plan.
    /// </summary>
    public long PlanStorage { get => _planStorage; set => this.RaiseAndSetIfChanged(ref _planStorage, value); }

    /// <summary>
    /// Gets or sets device count.
    /// </summary>
    public int DeviceCount { get => _deviceCount; set => this.RaiseAndSetIfChanged(ref _deviceCount, value); }

    /// <summary>
    /// Gets or sets device count display text.
    /// </summary>
    public string DeviceCountDisplayText { get => _deviceCountDisplayText; set => this.RaiseAndSetIfChanged(ref _deviceCountDisplayText, value); }


    /// <summary>
    /// Gets or Sets cloud file system indication.
    /// </summary>
    public bool IsCloudStoragePresent { get => _isCloudStoragePresent; set => this.RaiseAndSetIfChanged(ref _isCloudStoragePresent, value); }

    /// <summary>
    /// Gets or Sets device loading indication.
    /// </summary>
    public bool IsLoadingDevices { get => _isLoadingDevices; set => this.RaiseAndSetIfChanged(ref _isLoadingDevices, value); }

    /// <summary>
    /// Gets or Sets singular or plural text to display.
    /// </summary>
    public string CloudStoragePresentText
    {
        get => _cloudStoragePresentText;
        set => this.RaiseAndSetIfChanged(ref _cloudStoragePresentText, value);
    }

    public int FolderCount
    {
        get => _folderCount;
        set => this.RaiseAndSetIfChanged(ref _folderCount, value);
    }

    public string SelectedFolderCountDescription
    {
        get => _selectedFolderCountDescription;
        set => this.RaiseAndSetIfChanged(ref _selectedFolderCountDescription, value);
    }

    /// <summary>
    /// Leaves Settings for the backup folder picker, but only once IsbackedUp is true.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ChooseFoldersCommand { get; private set; }

    public bool IsUnlimitedStorage
    {
        get => _isUnlimitedStorage;
        set => this.RaiseAndSetIfChanged(ref _isUnlimitedStorage, value);
    }

    public bool IsMultiColorNeeded
    {
        get => _isMultiColorNeeded;
        set => this.RaiseAndSetIfChanged(ref _isMultiColorNeeded, value);
    }

    public List<StorageBarModel> StorageBarValues
    {
        get => _storageBarValues;
        set => this.RaiseAndSetIfChanged(ref _storageBarValues, value);
    }

    /// <summary>
    /// Fed by the sync-state pipeline in the constructor, and true only for the states listed
    /// there.
    /// </summary>
    readonly ObservableAsPropertyHelper<bool> _isbackedUp;
    public bool IsbackedUp => _isbackedUp.Value;

    readonly ObservableAsPropertyHelper<long> _usedStorage;
    public long UsedStorage => _usedStorage.Value;

    /// <summary>
    /// Recomputed whenever the unlimited flag, used space or allowed space changes.
    /// </summary>
    readonly ObservableAsPropertyHelper<string> _storageBarRightLabelText;
    public string StorageBarRightLabelText => _storageBarRightLabelText.Value;

    public ColorPartitionMode ColorPartition
    {
        get => _colorPartition;
        set => this.RaiseAndSetIfChanged(ref _colorPartition, value);
    }

    public string StorageBarLeftLabelText
    {
        get => _storageBarLeftLabelText;
        set => this.RaiseAndSetIfChanged(ref _storageBarLeftLabelText, value);
    }

    public double TotalStorage
    {
        get => _totalStorage;
        set => this.RaiseAndSetIfChanged(ref _totalStorage, value);
    }

    public Dictionary<string, double> StorageDevicewiseList
    {
        get => _storageDevicewiseList;
        set
        {
            // RaiseAndSetIfChanged notifies only when the reference changes; the extra raise below
            // notifies even when the same dictionary is set again.
            this.RaiseAndSetIfChanged(ref _storageDevicewiseList, value);
            this.RaisePropertyChanged(nameof(StorageDevicewiseList));
        }
    }

    public List<double> AllocationSizeDeviceWiseList
    {
        // Builds a new list from the dictionary's values on each read, or an empty list when no
        // dictionary is set. It raises no notification of its own, so OnActivate raises it after
        // the devices are loaded.
        get => StorageDevicewiseList != null ? new List<double>(StorageDevicewiseList.Values) : new List<double>();
    }

    public string PlanName
    {
        get => _planName;
        set => this.RaiseAndSetIfChanged(ref _planName, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MyDevicesViewModel"/> class.
    /// </summary>
    /// <param name="syncDataContext">Application level data.</param>
    /// <param name="deviceStorageCalculator">calculates the storage used device view model.</param>
    /// <param name="platform">interface providing platform specific services.</param>
    /// <param name="planProvider">interface to fetch plan name.</param>
    /// <param name="windowManager">Menagers for pop ups</param>
    public MyDevicesViewModel(
        SyncDataContext syncDataContext,
        DeviceStorageCalculator deviceStorageCalculator,
        IPlatform platform,
        SharedModelAbs.Plans.IStoragePlanProvider planProvider,
        IWindowViewManager windowManager
        )
    {
        // Starts true and is cleared only at the end of a successful InitializeDevices, so the
        // loading state stays on if device setup fails.
        IsLoadingDevices = true;
        IScheduler uiScheduler = RxApp.MainThreadScheduler;
        _syncDataContext = syncDataContext;
        _deviceStorageCalculator = deviceStorageCalculator;
        _platform = platform;
        Context = syncDataContext.AppDataContext;
        _windowManager = windowManager;
        ChooseFoldersCommand = ReactiveCommand.Create(ChooseFolders);
        DownloadAllCommand = ReactiveCommand.Create<DeviceViewModel>(DownloadAll);
        ButtonCommandProperty = ReactiveCommand.Create(ViewFiles);
        // With backups allowed the current device comes first, then real devices ahead of the
        // "other devices" row, then larger storage first. Otherwise rows are ordered by storage
        // alone, largest first. A missing plan counts as backups not allowed.
        SortExpressionComparer<DeviceViewModel> sortLogic;
        if (Context.ClientStatus.CurrentPlanInfo?.IsBackupAllowed ?? false)
        {
            sortLogic = SortExpressionComparer<DeviceViewModel>.Descending(t => t.IsCurrentDevice)
            .ThenByDescending(i => !i.IsOtherDevices)
            .ThenByDescending(o => o.Storage);
        }
        else
        {
            sortLogic = SortExpressionComparer<DeviceViewModel>.Descending(i => i.Storage);
        }
        // Example key: Name "Laptop" and DeviceName "Home" give "(Laptop Home)".
        _deviceListCache = new SourceCache<DeviceViewModel, string>(x => $"({x.Name} {x.DeviceName})");
        // Every cache edit flows through here, dropping nulls, sorting with sortLogic and updating
        // _deviceList, which backs DeviceList.
        _deviceListCache.Connect()
            .Where(x => x != null)
            .Sort(sortLogic)
            .Bind(out _deviceList)
            .Subscribe()
            .DisposeWith(_subscriptions);

        // None and DownloadCancellationInProgress never pass. Any other status passes only while
        // the list has rows. Because DistinctUntilChanged sits after the filter, a status is
        // delivered again only after a different status has passed the filter.
        this.WhenAnyValue(x => x.Context.DownloadStatus)
        .Where(x => x switch
        {
            DownloadStatus.None => false,
            DownloadStatus.DownloadCancellationInProgress => false,
            _ => DeviceList.Count > 0
        })
        .DistinctUntilChanged()
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(d =>
        {
            // An in-progress download locks every row except the selected one. Each other status
            // that passes, such as failed, cancelled or completed, goes to
            // FetchCancelledDownloadInfo, which resets all rows.
            if (d == DownloadStatus.DownloadInprogress)
            {
                FetchCurrentDownloadInfo(Context.SelectedDownloadDevice, d);
            }
            else
            {
                FetchCancelledDownloadInfo( d);
            }
        })
        .DisposeWith(_subscriptions);

        // Combines sync state and transfer count into one flag. Quiescent counts as true only when
        // TotalTransfers is 0, the five processing and exception states are always true, and any
        // other state is false.
        this.WhenAnyValue(
            x => x.Context.ClientStatus.CurrentSyncState,
            x => x._syncDataContext.SyncProgress.TotalTransfers,
            (state, transfers) => {
                switch( state ) {
                case SharedModelAbs.SyncStates.ProcessingSyncRoots:
                case SharedModelAbs.SyncStates.AwaitingAuthentication:
                case SharedModelAbs.SyncStates.ProcessingDownloads:
                case SharedModelAbs.SyncStates.ProcessingLocalOperations:
                case SharedModelAbs.SyncStates.Exception:
                    return true;
                case SharedModelAbs.SyncStates.Quiescent:
                    return transfers == 0;
                default:
                    return false;
                }
            }
        ).DistinctUntilChanged()
        .ToProperty(this, x => x.IsbackedUp, out _isbackedUp, scheduler: uiScheduler)
        .DisposeWith(_subscriptions);
        
        // Unlimited plans show only the humanized used space in the unlimited text. Limited plans
        // delegate to StorageBarHelper with used and allowed space.
        this.WhenAnyValue(
            x => x.Context.ClientStatus.CurrentPlanInfo.IsUnlimited,
            x => x.Context.ClientStatus.UserInfo.TotalUsedSpace,
            x => x.Context.ClientStatus.UserInfo.AllowedSpace,
            (isUnlimited, usedSpace, totalStorage) =>
            {
                return isUnlimited ? string.Format(Strings.StorageBarUnlimitedPlanRightText, SharedModelNetwork.StorageBarHelper.ToHumaizedString(SharedModelNetwork.DecimalPlaces.OneDecimal, usedSpace)) :
                 SharedModelNetwork.StorageBarHelper.GetRightLabelText(usedSpace, totalStorage);
            }
        ).ToProperty(this, x => x.StorageBarRightLabelText, out _storageBarRightLabelText, scheduler: RxApp.MainThreadScheduler)
        .DisposeWith(_subscriptions);
        // These three are written to backing fields directly, so no change notification is raised
        // for them. TotalStorage and PlanName below go through their setters.
        _isUnlimitedStorage = Context.ClientStatus.CurrentPlanInfo.IsUnlimited;
        _planStorage = Context.ClientStatus.UserInfo.AllowedSpace;
        _storageBarLeftLabelText = SharedModelNetwork.StorageBarHelper.GetLeftLabelText(planProvider.CurrentPlanName);
        TotalStorage = Context.ClientStatus.UserInfo.AllowedSpace;
        PlanName = Context.ClientStatus.CurrentPlanInfo.Name;

    }

    /// <summary>
    /// Called when __My device__ screen is invoked.
    /// </summary>
    protected override async void OnActivate()
    {
        // The spinner is hidden again both on the fetch-failure return and at the end, so each
        // path that leaves after it is shown also hides it.
        ShowGlobalSpinner(isShow: true);
        base.OnActivate();
        var myEventInfo = this.GetStartEventInfo(MetricsEvent.UserSettings);
        int attachcount;
        // Keeps a running count on the UserSettings start event, so an existing value of 2 becomes
        // 3, and with no value it starts at 1.
        if (myEventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.MY_DEVICES_CLICKS, out var existingValue))
        {
            attachcount = Convert.ToInt32(existingValue) + 1;
        }
        else
        {
            attachcount = 1;
        }
        myEventInfo.AddProperty(MetricsEventProperties.MY_DEVICES_CLICKS, attachcount);
        IList<DeviceViewModel> devices;
        try
        {
            // On failure the screen is left with the spinner hidden and no rows loaded, and
            // IsLoadingDevices stays true.
            devices = await _deviceStorageCalculator.GetDevices();
        }
        catch (Exception exp)
        {
            this.Log().Error(exp, "Exception occurred while fetching devices");
            ShowGlobalSpinner(isShow: false);
            return;
        }
        var selectedDevice = Context.SelectedDownloadDevice;
        // A pending cancellation counts as in progress here, so all other rows are disabled while
        // it finishes.
        var isDownloadInprogress = Context.DownloadStatus == DownloadStatus.DownloadInprogress || Context.DownloadStatus == DownloadStatus.DownloadCancellationInProgress;
        foreach (var device in devices)
        {
            // The row being downloaded, matched by both Name and DeviceName, shows the cancel
            // text. Its button is enabled only while the download is running, not while a cancel
            // is already pending.
            if ((device.Name == selectedDevice?.Name && device.DeviceName == selectedDevice?.DeviceName) && isDownloadInprogress)
            {
                var isCancelEnabled = Context.DownloadStatus == DownloadStatus.DownloadInprogress;
                device.DownloadAll = new()
                {
                    DownloadText = isCancelEnabled ? Strings.SettingsDownloadAllCancelText : Strings.SettingsDownloadAllCancelInprogressText,
                    DownloadCommandText = Strings.SettingsDownloadAllCancelCommandText,
                    IsEnabled = isCancelEnabled,
                    IsExpanded = true
                };
            }
            else
            {
                // Other rows are enabled only when no download is active. Expansion compares
                // DeviceName alone, so a different row sharing that DeviceName is also expanded.
                device.DownloadAll = new()
                {
                    DownloadText = Strings.SettingsMyDevicesDownloadAllContent,
                    DownloadCommandText = Strings.SettingsMyDevicesDownloadAllText,
                    IsEnabled = !isDownloadInprogress,
                    IsExpanded = Context.SelectedDownloadDevice?.DeviceName == device.DeviceName ? true : false
                };
            }
        }
        // Runs after DownloadAll is set on every device, so the rows placed in the cache already
        // carry their button state.
        await InitializeDevices(devices);
        this.RaisePropertyChanged(nameof(AllocationSizeDeviceWiseList));
        ShowGlobalSpinner(isShow: false);
    }

    private async Task InitializeDevices(IList<DeviceViewModel> devices)
    {
        try
        {
            var clientStatus = _syncDataContext.AppDataContext.ClientStatus;
            var storageBarValues = new List<StorageBarModel>();
            // This count reads the freshly fetched devices that UpdateCache below puts in the
            // bound list.
            var cloudSyncStorageRootCount = devices.Count(d => d.DeviceType == "VZWEB" || d.DeviceType == "SYNC");
            ColorPartition = ColorPartitionMode.Single;
            // Only counts of 1 and 2 change CloudStoragePresentText; any larger count keeps the
            // previous text.
            if (cloudSyncStorageRootCount > 0)
            {
                IsCloudStoragePresent = true;
                if (cloudSyncStorageRootCount == 1)
                {
                    CloudStoragePresentText = Strings.SettingsMyDevicesCloudStorageFolderText;
                }
                else if (cloudSyncStorageRootCount == 2)
                {
                    CloudStoragePresentText = Strings.SettingsMyDevicesCloudStorageFoldersText;
                }
            }

            var storageBarColor = "CustomBlue";
            // Storage used by others is total minus personal, so 50 GB total and 30 GB personal
            // give 20 GB; a negative result is clamped to 0.
            var otherDevicesUsedStorage = clientStatus.UserInfo.TotalUsedSpace - clientStatus.UserInfo.PersonalUsedSpace;
            if (otherDevicesUsedStorage < 0)
            {
                otherDevicesUsedStorage = 0;
            }

            var isOtherDevicesGreater = false;
            // Other devices count as greater when all fetched devices together use less than that
            // remainder.
            if (devices.Sum(d => d.Storage) < otherDevicesUsedStorage)
            {
                storageBarColor = "StorageBarBlue";
                isOtherDevicesGreater = true;
            }

            if (IsUnlimitedStorage)
            {
                storageBarColor = isOtherDevicesGreater ? "StorageBarGreen" : "Green";
            }

            // The fetched devices and the "other devices" row always get opposite shades of one
            // family. Limited and not greater gives CustomBlue to devices and StorageBarBlue to
            // the row. Limited and greater swaps them. Unlimited gives Green and StorageBarGreen
            // in the same pattern.
            devices.ToList().ForEach(f => f.StorageColor = storageBarColor);
            storageBarColor = IsUnlimitedStorage ? isOtherDevicesGreater ? "Green" : "StorageBarGreen" : isOtherDevicesGreater ? "CustomBlue" : "StorageBarBlue";

            // Synthetic row for storage used by the account's other users. It has no Name and is
            // flagged IsOtherDevices so the backup-allowed sort places it after real devices.
            var otherDevicesModel = new DeviceViewModel()
            {
                DeviceName = Strings.MyDevicesAccountOtherDevicesText,
                DeviceTypeDescription = Strings.MyDevicesAccountUserDevicesText,
                TotalStorageUsed = SharedModelNetwork.ByteSizeHelper.HumanizeByte(SharedModelNetwork.DecimalPlaces.OneDecimal, otherDevicesUsedStorage),
                Storage = otherDevicesUsedStorage,
                DeviceTypeImage = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceOtherDevicesImageSource : "device",
                StorageColor = storageBarColor,
                IsOtherDevices = true
            };
            // A member on a plan with backups sees the row described as the owner's devices, and
            // the bar splits into two colour partitions.
            if (!clientStatus.IsOwner && (clientStatus.CurrentPlanInfo.IsBackupAllowed))
            {
                otherDevicesModel.DeviceTypeDescription = Strings.MyDevicesAccountOwnerDevicesText;
                ColorPartition = ColorPartitionMode.Double;
            }


            // Replaces the whole cache first, so the row added next is not cleared. The row is
            // added only when it holds storage.
            UpdateCache(devices);
            if (otherDevicesModel.Storage > 0)
            {
                _deviceListCache.AddOrUpdate(otherDevicesModel);
            }

            var deviceListCache = _deviceListCache.Items;
            // Segments are built from the cache items, one per row with that row's storage and
            // colour.
            storageBarValues.AddRange(deviceListCache.Select(d => new StorageBarModel() { Storage = d.Storage, StorageColor = d.StorageColor }));

            // With no rows, a single empty CustomBlue segment keeps the bar from being given an
            // empty list.
            if (storageBarValues.Count == 0)
            {
                storageBarValues.Add(new StorageBarModel() { Storage = 0, StorageColor = "CustomBlue" });
            }

            // VZWEB and SYNC rows are cloud storage roots, not devices, so they are left out. A
            // count of 0 uses the plural text, as any count other than 1 does.
            DeviceCount = deviceListCache.Count(d => d.DeviceType != "VZWEB" && d.DeviceType != "SYNC");
            DeviceCountDisplayText = DeviceCount == 1 ? Strings.SettingsMyDevicesDeviceCountDisplayTextSingle : Strings.SettingsMyDevicesDeviceCountDisplayTextMultiple;
            StorageBarValues = new List<StorageBarModel>(storageBarValues);

            // The second "members" entry appears only when others have used storage, so a solo
            // account gets a one-entry dictionary.
            if (otherDevicesUsedStorage > 0)
            {
                StorageDevicewiseList = new()
                {
                    { Strings.SettingsMyAccountYouText, clientStatus.UserInfo.PersonalUsedSpace },
                    { Strings.SettingsMyAccountMembersText, otherDevicesUsedStorage }
                };
            }
            else
            {
                StorageDevicewiseList = new()
                {
                    { Strings.SettingsMyAccountYouText, clientStatus.UserInfo.PersonalUsedSpace },
                };
            }
            // ConfigureAwait(true) keeps the rest of this method, which sets bound properties, on
            // the captured context.
            await SetFolderCount().ConfigureAwait(true);

            var selDownloadDevice = Context.SelectedDownloadDevice;
            // Selects the row of the device being downloaded, looked up in the sorted list so the
            // position matches the view.
            if (selDownloadDevice is not null)
            {
                var selDevice = _deviceList.FirstOrDefault(d => d.Name == selDownloadDevice.Name && d.DeviceName == selDownloadDevice.DeviceName);
                SelectedDevicePosition = _deviceList.IndexOf(selDevice);
            }
            IsLoadingDevices = false;
        }
        catch (Exception exp)
        {
            this.Log().Error(exp, "Exception occurred while InitializeDevices");
            // Closes this screen, opens the generic error dialog over Settings, then closes the
            // Settings window.
            TryCloseAsync();
            _windowManager.DisplayModalDialog<SettingsViewModel, GenericErrorViewModel>(Context.LogInCancellationToken);
            this.CloseConductorWindow<SettingsViewModel>();
        }
    }

    private async Task SetFolderCount()
    {
        // Only sync roots of the backup repository are counted, and only the active ones. With no
        // roots at all, FolderCount and its description keep their previous values.
        var syncRoots = _syncDataContext.ClientMetadata.GetSyncRootsByRepository(Context.ClientInfo.BackupRepositoryName);
        if (syncRoots.Any())
        {
            FolderCount = syncRoots.Count(s => s.Active);
            // One active root uses the singular format. Any other count, including 0 when every
            // root is inactive, uses the plural format with the count.
            SelectedFolderCountDescription = (FolderCount == 1) ? string.Format(Strings.SettingsMyDevicesCurrentDeviceRootFolderText, 1) : string.Format(Strings.SettingsMyDevicesCurrentDeviceRootFoldersText, FolderCount);
            this.RaisePropertyChanged(nameof(FolderCount));
        }
       
   }
    private void ChooseFolders()
    {
        // While the flag is false, a warning toast is shown and the folder picker is not opened.
        if (!IsbackedUp)
        {
            ToastMsgType = ToastNotificationType.Warning;
            ToastMsgTitle = Strings.StillBackingUpWarningMessage;
            ToastMsgDesc = string.Empty;
            ShowToastNotification = true;
            return;
        }
        // Settings is closed before the picker opens, and the metrics event records Settings as
        // its source.
        this.CloseConductorWindow<SettingsViewModel>();
        this.CreateSingleEventInfo(MetricsEvent.OnBoardingCustomizeBackupFolders, (MetricsEventProperties.SOURCE, Constants.SETTINGS));
        this.ShowConductorWindow<MasterViewModel, WhatToBackupViewModel>();
    }

    private void DownloadAll(DeviceViewModel device)
    {
        // A second press on the row already downloading becomes a cancel, matched on both Name and
        // DeviceName.
        if (Context.DownloadStatus == DownloadStatus.DownloadInprogress &&
        Context.SelectedDownloadDevice != null &&
         Context.SelectedDownloadDevice.Name == device.Name &&
         Context.SelectedDownloadDevice.DeviceName == device.DeviceName)
        {
            CancelDownload();
            return;
        }

        // Any earlier status other than None, such as a finished or failed run, is cleared first,
        // together with completed-download tray notifications, so a new run starts from a reset
        // state.
        if(Context.DownloadStatus != DownloadStatus.None)
        {
            Context.ClientStatus.SysTrayNotifications.Remove(x => x.IsDownloadCompleted == true);
            Context.ResetDownloadAll();
        }


        var downloadMetricEvent = this.CreateStartEventInfo(MetricsEvent.DownloadAll);

        long diskFreeBytes = (long)_platform.GetFreeDiskSpace();
        long reqDiskbytes = device.Storage;

        downloadMetricEvent.AddProperties(
            (MetricsEventProperties.DOWNLOAD_ALL_REPO_TYPE, device.DeviceType),
            (MetricsEventProperties.DOWNLOAD_ALL_REPO_SIZE, device.Storage),
            (MetricsEventProperties.DOWNLOAD_ALL_AVAILABLE_DISK_SPACE, diskFreeBytes)
        );
        // The download is offered only when the device's stored bytes fit in free disk space;
        // equal sizes are allowed. A 5 GB device with 3 GB free shows the error toast and ends the
        // metric as failed with zero counts.
        if (reqDiskbytes <= diskFreeBytes)
        {
            _windowManager.DisplayModalDialogWithParams<SettingsViewModel, DownloadAllConfirmationViewModel, DeviceViewModel>(device, Context.LogInCancellationToken);
        }
        else
        {
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = Strings.DownloadAllWarning;
            ToastMsgDesc = string.Format(Strings.DownloadAllWarningMessage, device.TotalStorageUsed, SharedModelNetwork.ByteSizeHelper.HumanizeByte(SharedModelNetwork.DecimalPlaces.OneDecimal, diskFreeBytes));
            ShowToastNotification = true;
            downloadMetricEvent.EndWithFailure(
                    (MetricsEventProperties.REASON, "Not enough storage"),
                    (MetricsEventProperties.DOWNLOAD_ALL_SUCCESS_COUNT, 0),
                    (MetricsEventProperties.DOWNLOAD_ALL_FAILURE_COUNT, 0)
                );
        }
    }

    private void CancelDownload()
    {
        // The cancel metric reads from the selected download device, so each property is null when
        // no device is selected.
        var selDevice = _syncDataContext.AppDataContext.SelectedDownloadDevice;
        this.CreateStartEventInfo(MetricsEvent.DownloadAllCancel,
        (MetricsEventProperties.DOWNLOAD_ALL_REPO_TYPE, selDevice?.DeviceType),
        (MetricsEventProperties.DOWNLOAD_ALL_REPO_SIZE, selDevice?.Storage),
        (MetricsEventProperties.DOWNLOAD_ALL_REPO_FILE_COUNT, selDevice?.ChildItemsCount));

        // The row is switched to the pending-cancel state before the cancel dialog opens. If the
        // status is still DownloadInprogress once the call returns, the row gets its cancelable
        // state back.
        FetchCurrentDownloadInfo( Context.SelectedDownloadDevice, DownloadStatus.DownloadCancellationInProgress);
        _windowManager.DisplayModalDialog<SettingsViewModel, DownloadAllCancelViewModel>(Context.LogInCancellationToken);
        if (Context.DownloadStatus == DownloadStatus.DownloadInprogress)
        {
            FetchCurrentDownloadInfo( Context.SelectedDownloadDevice, DownloadStatus.DownloadInprogress);
        }
    }

    private void FetchCurrentDownloadInfo(DeviceViewModel selDevice, DownloadStatus status)
    {
        try
        {
            var isDownloadInProgress = DownloadStatus.DownloadInprogress == status;
            var deviceListCache = _deviceListCache.Items;

            // All with a lambda that always returns true is used to visit every row that has
            // DownloadAll. Only the row matching both Name and DeviceName gets the cancel text;
            // every other row is disabled.
            deviceListCache.Where(x => x.DownloadAll != null).All(device =>
            {
                if (device.Name == selDevice.Name && device.DeviceName == selDevice.DeviceName)
                {
                    device.DownloadAll.DownloadText = isDownloadInProgress ? Strings.SettingsDownloadAllCancelText : Strings.SettingsDownloadAllCancelInprogressText;
                    device.DownloadAll.DownloadCommandText = Strings.SettingsDownloadAllCancelCommandText;
                    device.DownloadAll.IsEnabled = isDownloadInProgress;
                    device.DownloadAll.IsExpanded = true;
                }
                else
                {
                    device.DownloadAll.IsEnabled = false;
                }
                return true;
            });
            // The changed rows are written back through UpdateCache so the bound, sorted list is
            // rebuilt with their new DownloadAll state.
            UpdateCache(deviceListCache);
            if (selDevice is not null)
            {
                var selDownloadDevice = _deviceList.FirstOrDefault(d => d.Name == selDevice.Name && d.DeviceName == selDevice.DeviceName);
                SelectedDevicePosition = _deviceList.IndexOf(selDownloadDevice);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the message only, and the rows keep whatever state they
            // reached.
            this.Log().Error("Error FetchCurrentDownloadInfo" + ex.Message);

        }
    }

    private void FetchCancelledDownloadInfo(DownloadStatus dStatus)
    {
        // Failed and cancelled statuses each add a toast; every status routed here, including
        // completion, ends with all rows reset.
        if (dStatus == DownloadStatus.DownloadFailed)
        {
            OnDownloadError();
        }
        else if (dStatus == DownloadStatus.DownloadCancelled)
        {
            OnDownloadCancel();
        }
        DownloadAllCompleteInfo();
    }

    private void DownloadAllCompleteInfo()
    {
        try
        {
            var deviceListCache = _deviceListCache.Items;
            // Every row is re-enabled with the default Download All text, and only rows whose
            // DeviceName equals the selected download device stay expanded.
            deviceListCache.Where(x => x.DownloadAll != null).All(d =>
            {
                d.DownloadAll.DownloadText = Strings.SettingsMyDevicesDownloadAllContent;
                d.DownloadAll.DownloadCommandText = Strings.SettingsMyDevicesDownloadAllText;
                d.DownloadAll.IsEnabled = true;
                d.DownloadAll.IsExpanded = Context.SelectedDownloadDevice?.DeviceName == d.DeviceName ? true : false;
                return true;
            });
            UpdateCache(deviceListCache);
            // Reselects the last download device so its row stays in focus after the reset.
            var selDownloadDevice = Context.SelectedDownloadDevice;
            if (selDownloadDevice is not null)
            {
                var selDevice = _deviceList.FirstOrDefault(d => d.Name == selDownloadDevice.Name && d.DeviceName == selDownloadDevice.DeviceName);
                SelectedDevicePosition = _deviceList.IndexOf(selDevice);
            }
        }
        catch (Exception ex)
        {
            this.Log().Error("Error DownloadAllCompleteInfo" + ex.Message);
        }
    }

    private void OnDownloadError() {
        ToastMsgType = ToastNotificationType.Error;
        ToastMsgTitle = Strings.DownloadFailedHeaderText;
        ToastMsgDesc = Strings.ToolbarUpdateFailedContent2;
        ShowToastNotification = true;
    }

    private void OnDownloadCancel() {
        ToastMsgType = ToastNotificationType.Info;
        ToastMsgTitle = Strings.DownloadCancelHeader;
        ToastMsgDesc = Strings.DownloadCancelMessage;
        // Only the cancel toast turns on the action button, which runs ViewFiles.
        ShowButtonProperty = true;
        ButtonContentProperty = Strings.DownloadCompleteCommandViewfilesText;
        ShowToastNotification = true;
    }

    private void ViewFiles() {
        this.CloseConductorWindow<SettingsViewModel>();
        // Settings is closed first; the folder opens only when a default downloads path is set.
        var downloadPath = Context.ClientInfo.DefaultDownloadsPath;
        if (!string.IsNullOrEmpty(downloadPath)) {
            _platform.OpenFolder(downloadPath);
        }
    }

    private void UpdateCache(IEnumerable<DeviceViewModel> devices)
    {
        // Clearing and re-adding inside one Edit delivers a single change set, so the sorted bound
        // list never shows an empty state in between. Devices with the same key collapse to the
        // last one given.
        _deviceListCache.Edit(innerList =>
        {
            innerList.Clear();
            innerList.AddOrUpdate(devices);
        });
    }
}
