/*
 * Decides which view models fill the toolbar's header, main content and bottom notification slots,
 * reacting to login, device, backtrack and tray-notification state. The constructor subscribes
 * handlers that resolve view models through Splat's Locator and assign them to the three
 * raise-on-change properties. A full-view notification swaps the header for a banner and blanks
 * the other slots, after the previous header and content are stashed in _contentCache.
 * RestoreContent puts them back when the notification clears or the toolbar reopens.
 * IsContentViewVisible, set in ShowContent, also steers which tray notification reaches the bottom
 * slot.
 */
using System.Reactive.Linq;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.SharedModel;

public class ToolbarContentManager : ReactiveObject
{
    public ToolbarContentManager(
        AppStatus appStatus,
        ClientStatus clientStatus,
        UserSettings userSettings,
        FeedbackProvider feedbackProvider,
        AppDataContext appDataContext
    )
    {
        _userSettings = userSettings;
        _appStatus = appStatus;
        _clientStatus = clientStatus;
        _sysTrayNotifications = _clientStatus.SysTrayNotifications;
        _feedbackProvider = feedbackProvider;
        _appDataContext = appDataContext;

        _feedbackProvider.FeedbackRequired();

        // Starting slots before any subscription delivers a value: the header, the welcome banner
        // as content, and an empty bottom notification.
        Header = Locator.Current.GetService<HeaderViewModel>();
        Content = Locator.Current.GetService<WelcomeBannerViewModel>();
        BottomNotification = Locator.Current.GetService<EmptyViewModel>();

        // WhenAnyValue emits the current value on subscribe, so this pipeline and the ones below
        // also run once with the starting state. DistinctUntilChanged drops a repeated login
        // status.
        this.WhenAnyValue(x => x._appStatus.LoginStatus)
            .DistinctUntilChanged()
            .ObserveOnMainScheduler()
            .Subscribe(OnLoginStatusChange);

        // Device status is mapped to a content state before DistinctUntilChanged, so moving
        // between two statuses that both map to MainContent does not re-run ShowContent. Example:
        // New gives Welcome, Restore gives Restore, and any other value gives MainContent.
        this.WhenAnyValue(x => x._clientStatus.DeviceStatus)
            .Select(deviceStatus => deviceStatus switch
            {
                DeviceStatus.New => ContentState.Welcome,
                DeviceStatus.Restore => ContentState.Restore,
                _ => ContentState.MainContent,
            })
            .DistinctUntilChanged()
            .ObserveOnMainScheduler()
            .Subscribe(ShowContent);


        this.WhenAnyValue(x => x._appDataContext.BacktrackStatus)
            .DistinctUntilChanged()
            .ObserveOnMainScheduler()
            .Subscribe(OnBacktrackStatusChange);

        // Fires when either the bottom or the top active notification changes. Both values are
        // passed together so HandleTopNotification can choose between them.
        this.WhenAnyValue(
                x => x._sysTrayNotifications.BottomActiveNotification,
                x => x._sysTrayNotifications.TopActiveNotification
            )
            .ObserveOnMainScheduler()
            .Subscribe(x =>
            {
                OnNotification(x.Item1, x.Item2);
            });

        // Full-view notifications flagged ShowAfterToolbarIsClosed are held back here. CanClose
        // shows them instead when the toolbar is about to close.
        this.WhenAnyValue(x => x._sysTrayNotifications.FullViewNotification)
            .DistinctUntilChanged()
            .Where(notification => !notification.GetProperty<bool>("ShowAfterToolbarIsClosed"))
            .ObserveOnMainScheduler()
            .Subscribe(OnFullViewNotification);
    }

    private enum ContentState
    {
        Welcome,
        MainContent,
        Restore,
        BacktrackProgress
    }

    private ReactiveObject? _header;
    public ReactiveObject? Header
    {
        get => _header;
        private set => this.RaiseAndSetIfChanged(ref _header, value);
    }

    private ReactiveObject? _content;
    public ReactiveObject? Content
    {
        get => _content;
        private set => this.RaiseAndSetIfChanged(ref _content, value);
    }

    private ReactiveObject? _bottomNotification;
    public ReactiveObject? BottomNotification
    {
        get => _bottomNotification;
        private set => this.RaiseAndSetIfChanged(ref _bottomNotification, value);
    }

    /// <summary>
    /// True only while MainContent is shown. HandleTopNotification reads it to decide whether the
    /// top notification may take the bottom slot.
    /// </summary>
    private bool _isContentViewVisible;
    public bool IsContentViewVisible
    {
        get => _isContentViewVisible;
        private set => this.RaiseAndSetIfChanged(ref _isContentViewVisible, value);
    }

    /// <summary>
    /// Holds the header and content displaced by a full-view banner, keyed by the property names.
    /// While it is empty, RestoreContent has nothing to put back.
    /// </summary>
    private readonly Dictionary<string, ReactiveObject> _contentCache = [];
    private readonly UserSettings _userSettings;
    private readonly AppStatus _appStatus;
    private readonly ClientStatus _clientStatus;
    private readonly SysTrayNotifications _sysTrayNotifications;
    private readonly FeedbackProvider _feedbackProvider;
    private readonly AppDataContext _appDataContext;

    /// <summary>
    /// Only InProgress, Completed and Failed change the content. Any other status leaves it as it
    /// is.
    /// </summary>
    private void OnBacktrackStatusChange(BacktrackStatusEnum status)
    {
        if (status == BacktrackStatusEnum.InProgress)
        {
            ShowContent(ContentState.BacktrackProgress);
            return;
        }

        if (status == BacktrackStatusEnum.Completed || status == BacktrackStatusEnum.Failed)
        {
            ShowContent(ContentState.MainContent);
        }
    }

    /// <summary>
    /// Returns false to block a close when the full-view notification was deferred. The flag is
    /// cleared and the notification is shown now, so a later call with the same notification
    /// returns true.
    /// </summary>
    public bool CanClose()
    {
        var fullViewNotification = _sysTrayNotifications.FullViewNotification;

        if (!fullViewNotification.GetProperty<bool>("ShowAfterToolbarIsClosed"))
        {
            return true;
        }

        fullViewNotification.UpdateProperty("ShowAfterToolbarIsClosed", false);

        OnFullViewNotification(fullViewNotification);

        return false;
    }

    public void OnToolbarClose()
    {
        _sysTrayNotifications.OnToolbarClose();
    }

    /// <summary>
    /// With no full-view notification pending, puts back any header and content that a banner
    /// displaced.
    /// </summary>
    public void OnToolbarOpen()
    {
        if (_sysTrayNotifications.FullViewNotification.IsNone)
        {
            RestoreContent();
        }
    }

    /// <summary>
    /// Example: logged in, no device added and a plan that is not contacts-only gives Welcome.
    /// Logged out always gives Welcome.
    /// </summary>
    private void OnLoginStatusChange(LoginStatus status)
    {
        var contentState = status.IsLoggedIn && 
                          (_userSettings.OnBoardingStatus.IsDeviceAdded() || 
                           _clientStatus.CurrentPlanInfo.IsContactsOnly) 
                               ? ContentState.MainContent 
                               : ContentState.Welcome;
        
        ShowContent(contentState);
    }

    private void ShowContent(ContentState state)
    {
        // While the initial-backup banner covers the toolbar, the content is not swapped. Dropping
        // the cached Content makes RestoreContent rebuild it later from the login status instead
        // of restoring an outdated view.
        if (_sysTrayNotifications.FullViewNotification.IsInitialBackUp)
        {
            _contentCache.Remove(nameof(Content));
            return;
        }

        IsContentViewVisible = state == ContentState.MainContent;

        switch (state)
        {
            case ContentState.MainContent:
                UpdateContent<ContentViewModel>();
                break;
            case ContentState.Welcome:
                UpdateContent<WelcomeBannerViewModel>();
                break;
            case ContentState.Restore:
                UpdateContent<RestoreViewModel>();
                break;
            case ContentState.BacktrackProgress:
                UpdateContent<BacktrackToolbarViewModel>();
                break;
        }
    }

    private void OnNotification(SysTrayToastNotification bottomNotification, SysTrayToastNotification topNotification)
    {
        // May return the top notification in place of the bottom one. As a side effect, it may
        // also switch the content to MainContent.
        var notification = HandleTopNotification(topNotification, bottomNotification);

        INotificationViewModel? vm = null;

        if (notification == SysTrayToastNotification.DailyUploadLimitWarning ||
            notification == SysTrayToastNotification.MonthlyUploadLimitWarning)
        {
            vm = UpdateNotification<UploadWarningViewModel>();
        }
        else if (notification == SysTrayToastNotification.MonthlyUploadLimitBreached)
        {
            vm = UpdateNotification<MonthlyUploadLimitBreachedViewModel>();
        }
        else if (notification == SysTrayToastNotification.FileConflict)
        {
            vm = UpdateNotification<FileConflictViewModel>();
        }
        else if (notification.IsFeedback)
        {
            vm = UpdateNotification<FeedbackRatingViewModel>();
        }
        else if (notification.IsUpdateNotifications)
        {
            vm = UpdateNotification<UpdateNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.NoInternetConnection)
        {
            vm = UpdateNotification<NoNetworkViewModel>();
        }
        else if (notification == SysTrayToastNotification.SyncError)
        {
            vm = UpdateNotification<ErrorViewModel>();
        }
        else if (notification == SysTrayToastNotification.BacktrackComplete ||
                 notification == SysTrayToastNotification.BacktrackFailed)
        {
            vm = UpdateNotification<BacktrackNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.StorageTabErrorNotification)
        {
            vm = UpdateNotification<StorageTabErrorNotificationViewModel>();
        }
        else if (notification == SysTrayToastNotification.DownAllInProgress)
        {
            vm = UpdateNotification<DownloadProgressViewModel>();
        }
        else if (notification == SysTrayToastNotification.DownloadComplete)
        {
            vm = UpdateNotification<DownloadCompleteViewModel>();
        }
        else if (notification == SysTrayToastNotification.DownloadFailed)
        {
            vm = UpdateNotification<DownloadFailedViewModel>();
        }
        else if (notification == SysTrayToastNotification.DownAllCancelled)
        {
            vm = UpdateNotification<DownloadCancelViewModel>();
        }
        else if (notification == SysTrayToastNotification.FiosUserChangePlanNotification)
        {
            vm = UpdateNotification<FiosUserChangedPlanViewModel>();
        }
        else
        {
            // Unmatched notifications clear the slot. vm stays null, so no view model is told
            // about them.
            UpdateNotification<EmptyViewModel>();
        }

        // Called even when UpdateNotification reused the existing view model, so that view model
        // receives every new notification of its type.
        vm?.OnNotification(notification);
    }

    private void OnFullViewNotification(SysTrayToastNotification notification)
    {
        if (notification.IsNone)
        {
            RestoreContent();
            return;
        }

        ReactiveObject? bannerVm = null;

        // Only ShowInitialBackup produces a banner. Any other non-None full-view notification
        // leaves bannerVm null, and CacheContentAndShow returns without changes.
        if (notification == SysTrayToastNotification.ShowInitialBackup)
        {
            var vm = Locator.Current.GetService<InitialBackupViewModel>();
            vm?.OnNotification(notification);
            bannerVm = vm;
        }

        CacheContentAndShow(bannerVm);
    }


    /// <summary>
    /// Example: with the content view visible, the bottom notification is used. Otherwise, a top
    /// notification that can show at the bottom wins. A restore-complete top notification switches
    /// to MainContent, which also makes the content view visible, and the bottom notification is
    /// returned.
    /// </summary>
    private SysTrayToastNotification HandleTopNotification(SysTrayToastNotification top, SysTrayToastNotification bottom)
    {
        if (IsContentViewVisible)
        {
            return bottom;
        }

        if (top.CanShowAtBottomPosition)
        {
            return top;
        }

        if (top.IsRestoreComplete)
        {
            ShowContent(ContentState.MainContent);
        }

        return bottom;
    }

    private void RestoreContent()
    {
        if (!_contentCache.Any())
        {
            return;
        }

        // Falls back to a fresh HeaderViewModel when no header was cached.
        if (!_contentCache.TryGetValue(nameof(Header), out var temp))
        {
            temp = Locator.Current.GetService<HeaderViewModel>();
        }
        
        Header = temp;

        if (_contentCache.TryGetValue(nameof(Content), out temp))
        {
            Content = temp;
        }
        else
        {
            // Content is missing when ShowContent removed it during the initial backup, so it is
            // recomputed from the current login status.
            OnLoginStatusChange(_appStatus.LoginStatus);
        }

        // CacheContentAndShow blanked the bottom slot, so the current tray notifications are
        // applied again.
        OnNotification(_sysTrayNotifications.BottomActiveNotification, _sysTrayNotifications.TopActiveNotification);
        // An empty cache marks that no banner is active, so later calls return early.
        _contentCache.Clear();
    }

    private void CacheContentAndShow(ReactiveObject? bannerVm)
    {
        if (bannerVm is null)
        {
            return;
        }

        // Clearing first is needed because Dictionary.Add throws when a key already exists.
        _contentCache.Clear();
        _contentCache.Add(nameof(Header), _header!);
        _contentCache.Add(nameof(Content), _content!);

        Header = bannerVm;

        Content = Locator.Current.GetService<EmptyViewModel>();
        BottomNotification = Locator.Current.GetService<EmptyViewModel>();
    }

    /// <summary>
    /// Resolves a new view model only when the slot holds a different type. Repeated notifications
    /// of one kind therefore keep the same instance and its state.
    /// </summary>
    private T UpdateNotification<T>() where T : ReactiveObject
    {
        if (BottomNotification is not T)
        {
            BottomNotification = Locator.Current.GetService<T>();
        }

        return (T)BottomNotification!;
    }

    /// <summary>
    /// Same reuse rule as UpdateNotification, applied to the content slot.
    /// </summary>
    private T UpdateContent<T>() where T : ReactiveObject
    {
        if (Content is not T)
        {
            Content = Locator.Current.GetService<T>();
        }

        return (T)Content!;
    }
}
