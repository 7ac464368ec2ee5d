/*
 * Decides which notification view and which tab content the toolbar shows. Two observers feed the
 * same chooser. One fires on sync-phase changes and the other on the client's top active tray
 * notification, and each keeps the higher of the sync phase's notification and the active
 * notification. Plan changes and archive-date changes choose the content view. View models come
 * from the Splat locator and are swapped only when the wanted type differs from the current one,
 * so an existing instance and its state are kept.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.CrossCutting;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class ContentViewModel : BaseViewModel
{
    private readonly ClientStatus _clientStatus;
    private readonly IStoragePlanProvider _storagePlanProvider;
    private readonly ISyncProgressService _syncProgressService;
    private readonly UserSettings _userSettings;
    /// <summary>
    /// Holds the view picked by OnTopNotificationChange. It starts as the EmptyViewModel set in the
    /// constructor.
    /// </summary>
    private ReactiveObject _topNotificationViewModel;
    private ReactiveObject _tabContentViewModel;
    /// <summary>
    /// Set to true when contacts-only content is shown. Nothing here sets it back to false.
    /// </summary>
    private bool _isNonResizableContent;

    public bool IsNonResizableContent
    {
        get => _isNonResizableContent;
        set => this.RaiseAndSetIfChanged(ref _isNonResizableContent, value);
    }

    public ReactiveObject TopNotificationViewModel
    {
        get => _topNotificationViewModel;
        set => this.RaiseAndSetIfChanged(ref _topNotificationViewModel, value);
    }

    public ReactiveObject TabContentViewModel
    {
        get => _tabContentViewModel;
        set => this.RaiseAndSetIfChanged(ref _tabContentViewModel, value);
    }

    public ContentViewModel(ClientStatus clientStatus, IStoragePlanProvider storagePlanProvider, ISyncProgressService syncProgressService, UserSettings userSettings)
    {
        _clientStatus = clientStatus;
        _storagePlanProvider = storagePlanProvider;
        _syncProgressService = syncProgressService;
        _userSettings = userSettings;
        // Starting with EmptyViewModel means a first notification of None finds it already empty
        // and leaves it alone.
        TopNotificationViewModel = Locator.Current.GetService<EmptyViewModel>();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // Update notification
        this.WhenAnyValue(x => x._syncProgressService.SyncingPhase)
            .Select(x => x.ToNotification().GetHigher(_clientStatus.SysTrayNotifications.TopActiveNotification))
            .ObserveOnMainScheduler()
            .Subscribe(OnTopNotificationChange)
            .DisposeWith(disposables);

        // Update notification
        this.WhenAnyValue(x => x._clientStatus.SysTrayNotifications.TopActiveNotification)
            .Select(x => _syncProgressService.SyncingPhase.ToNotification().GetHigher(x))
            .ObserveOnMainScheduler()
            .Subscribe(OnTopNotificationChange)
            .DisposeWith(disposables);

        // Update content
        this.WhenAnyValue(x => x._clientStatus.CurrentPlanInfo)
            .ObserveOnMainScheduler()
            .Subscribe(OnUserPlanChange)
            .DisposeWith(disposables);

        // The archive date is only a trigger. Its value is thrown away and the grace-period flag
        // is read again from the plan provider each time it changes.
        this.WhenAnyValue(x => x._userSettings.DateWhenArchiveCloud)
            .Select(x => _storagePlanProvider.IsUserInGracePeriod)
            .ObserveOnMainScheduler()
            .Subscribe(OnContactsOnlyUserChange)
            .DisposeWith(disposables);

        // The UserSettings are set before we can subscribe to them.
        OnUserPlanChange(_clientStatus.CurrentPlanInfo);
    }

    protected override void OnDeactivated()
    {
        this.Log().Debug($"Deactivated ContentViewModel");
    }

    /// <summary>
    /// The checks run in order: a VDrive plan comes first, then contacts-only, and every other plan
    /// falls to the non-VDrive recent view. The contacts-only branch chooses its view through the
    /// grace-period check instead of directly.
    /// </summary>
    private void OnUserPlanChange(IStoragePlan plan)
    {
        if (plan.IsVDrive)
        {
            UpdateContent<RecentViewModel>();
        }
        else if(plan.IsContactsOnly)
        {
            OnContactsOnlyUserChange(_storagePlanProvider.IsUserInGracePeriod);
        }
        else
        {
            UpdateContent<NonVDriveRecentViewModel>();
        }
    }

    /// <summary>
    /// It returns early unless the current plan is contacts-only. Because of this, archive-date
    /// changes have no effect for other plans.
    /// </summary>
    private void OnContactsOnlyUserChange(bool isUserInGracePeriod)
    {
        if (!_clientStatus.CurrentPlanInfo.IsContactsOnly)
        {
            return;
        }

        // A user in the grace period gets the grace-period view, and any other contacts-only user
        // gets the contacts-only view.
        if (isUserInGracePeriod)
        {
            UpdateContent<UserInGracePeriodViewModel>();
        }
        else
        {
            UpdateContent<ContactsOnlyUserViewModel>();
        }

        IsNonResizableContent = true;
    }

    /// <summary>
    /// The branches run in order, so restore-complete wins over the checks after it.
    /// CheckFileUpdates and SyncingAfterPause share one view model. A notification that matches no
    /// branch leaves the current view in place and is not forwarded to it.
    /// </summary>
    private void OnTopNotificationChange(SysTrayToastNotification notification)
    {
        this.Log().Debug($"ContentViewModel::OnTopNotificationChange {notification}");

        INotificationViewModel topNotificationViewModel = null;

        if (notification.IsRestoreComplete)
        {
            topNotificationViewModel = UpdateNotification<RestoreNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.CheckFileUpdates || notification == SysTrayToastNotification.SyncingAfterPause)
        {
            topNotificationViewModel = UpdateNotification<SyncingAfterPauseViewModel>();
        }
        else if (notification.IsUploadInProgress)
        {
            topNotificationViewModel = UpdateNotification<SyncingNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.SyncPaused)
        {
            topNotificationViewModel = UpdateNotification<PauseNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.SyncError)
        {
            topNotificationViewModel = UpdateNotification<ErrorViewModel>();
        }
        else if (notification == SysTrayToastNotification.CloudIsFull)
        {
            topNotificationViewModel = UpdateNotification<CloudOutOfStorageViewModel>();
        }
        else if (notification == SysTrayToastNotification.DailyUploadLimitBreached)
        {
            topNotificationViewModel = UpdateNotification<DailyThresholdViewModel>();
        }
        else if (notification == SysTrayToastNotification.MandatoryUpdate)
        {
            topNotificationViewModel = UpdateNotification<MandatoryUpdateAvailableViewModel>();
        }
        else if (notification == SysTrayToastNotification.NoInternetConnection)
        {
            topNotificationViewModel = UpdateNotification<NoNetworkViewModel>();
        }
        else if (notification.IsNone && TopNotificationViewModel is not EmptyViewModel)
        {
            TopNotificationViewModel = Locator.Current.GetService<EmptyViewModel>();
        }

        // Only views chosen by one of the branches above receive the notification. Clearing to the
        // empty view forwards nothing.
        topNotificationViewModel?.OnNotification(notification);
    }

    /// <summary>
    /// It reuses the current notification view when it is already of type T. Otherwise it resolves
    /// a new one from the locator and assigns it, which raises a property change.
    /// </summary>
    protected T UpdateNotification<T>() where T : ReactiveObject
    {
        if (TopNotificationViewModel is not T)
        {
            TopNotificationViewModel = Locator.Current.GetService<T>();
        }

        return (T)TopNotificationViewModel;
    }

    /// <summary>
    /// Works like UpdateNotification but for the tab content slot, so asking twice for the same
    /// type keeps one instance.
    /// </summary>
    protected T UpdateContent<T>() where T : ReactiveObject
    {
        if (TabContentViewModel is not T)
        {
            TabContentViewModel = Locator.Current.GetService<T>();
        }

        return (T)TabContentViewModel;
    }
}
