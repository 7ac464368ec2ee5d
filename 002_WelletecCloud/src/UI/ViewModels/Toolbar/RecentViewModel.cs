/*
 * Chooses what the recent tab shows from onboarding status, device status and whether the
 * empty-file-list view should appear. The constructor watches the sync state, the total transfer
 * count and the size of the upload collection, and reduces them to a backed-up flag. Each change
 * of that flag goes to DisplayEmptyFileListView, which sets _isEmptyFileListVisible and redraws
 * the recent tab if it is selected. That subscription is held in _subscriptions rather than in the
 * activation disposables, so it is not tied to activation. The onboarding and device-status
 * subscription ends with each activation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class RecentViewModel : BaseRecentViewModel
{
    private readonly UserSettings _userSettings;
    private readonly IFileLevelProgressService _fileLevelProgressService;
    private readonly SyncDataContext _syncDataContext;

    private bool _isEmptyFileListVisible;
    private readonly CompositeDisposable _subscriptions = new();

    public RecentViewModel(IWindowViewManager vmWindowManager, IStoragePlanProvider plansProvider, ClientStatus clientStatus, 
        UserSettings userSettings, IFileLevelProgressService fileLevelProgressService, SyncDataContext syncDataContext) : 
        base(vmWindowManager, plansProvider, clientStatus)
    {
        _userSettings = userSettings;
        _fileLevelProgressService = fileLevelProgressService;
        _syncDataContext = syncDataContext;

        this.WhenAnyValue(
                x => x._syncDataContext.AppDataContext.ClientStatus.CurrentSyncState, 
                x => x._syncDataContext.SyncProgress.TotalTransfers, 
                x => x._fileLevelProgressService.UploadCollection.Count, 
                (state, transfers, uploadCollectionCount) =>
                {
                    // Example: Uploading with 0 transfers and an empty upload collection gives
                    // true. Uploading with 3 transfers falls to the default and gives false.
                    // BackedUp gives true only when the upload collection is empty.
                    switch (state)
                    {
                        case SyncStates.BackedUp:
                        case SyncStates.ConfigurationChanged: 
                        case SyncStates.BackedUpWithErrors: 
                            return uploadCollectionCount == 0;
                        case SyncStates.Uploading when transfers == 0:
                            return uploadCollectionCount == 0;
                        default: return false;
                    }
                })
            .DistinctUntilChanged()
            .Subscribe(DisplayEmptyFileListView)
            .DisposeWith(_subscriptions);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug("OnActivated RecentViewModel");

        base.OnActivated(disposables);

        this.WhenAnyValue(x => x._userSettings.OnBoardingStatus, x => x._clientStatus.DeviceStatus)
            .DistinctUntilChanged()
            .ObserveOnMainScheduler()
            .Subscribe(x => { UpdateView(); })
            .DisposeWith(disposables);

        // Called directly as well, because values from the subscription arrive through the main
        // scheduler.
        UpdateView();
    }

    protected override void OnDeactivated()
    {
        this.Log().Debug("Deactivated RecentViewModel");

        base.OnDeactivated();
    }

    protected override void DisplayRecentTab()
    {
        // No device added shows the add-device view. A device that is added but not ready shows
        // the syncing image. A ready device shows the empty list or the recent list, depending on
        // the flag.
        if (_userSettings.OnBoardingStatus.IsDeviceAdded())
        {
            if (_clientStatus.DeviceStatus.IsReady())
            {
                if (_isEmptyFileListVisible)
                {
                    UpdateContent<EmptyFileListViewModel>();
                    return;
                }

                UpdateContent<RecentFileListViewModel>();
                return;
            }

            UpdateContent<SyncingImageViewModel>();
        }
        else
        {
            UpdateContent<ToolbarAddDeviceViewModel>();
        }
    }

    protected override void DisplayStorageTab()
    {
        // Only an owner without member management gets the non-shareable view; every other
        // combination gets the shareable one.
        if (_clientStatus.IsMemberManagementEnabled || !_clientStatus.IsOwner)
        {
            UpdateContent<ShareableStorageViewModel>();
        }
        else
        {
            UpdateContent<NonShareableStorageViewModel>();
        }
    }

    private void DisplayEmptyFileListView(bool _isBackedUp)
    {
        // A running backtrack counts as backed up. The upload collection is checked again here, so
        // the flag is true only if it is empty at the moment of this call.
        if (_isBackedUp || _syncDataContext.BacktrackMode == BacktrackMode.Running)
        {
            if (_fileLevelProgressService.UploadCollection.Count == 0)
            {
                _isEmptyFileListVisible = true;
            }
            else
            {
                _isEmptyFileListVisible = false;
            }
        }
        else
        {
            _isEmptyFileListVisible = false;
        }

        // When another tab is selected, the new flag only takes effect the next time the recent
        // tab is displayed.
        if (SelectedTab == ToolbarTab.Recent) DisplayRecentTab();
    }
}
