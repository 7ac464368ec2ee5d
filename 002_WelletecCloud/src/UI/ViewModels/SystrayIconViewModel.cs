/*
 * Works out the tray icon from the app state, the sync state, the grace period, a contacts-only
 * plan, the high-priority notification and whether uploads are allowed. Every change to these
 * inputs runs IconFromState. Repeated results are dropped, and the result is throttled for two
 * seconds before it is published as SystrayIcon on the main thread. IconFromState also has side
 * effects: it sets IsNetworkAvailable, may clean up the upload delayer, and starts or ends the
 * Backup metric while Running. The grace-period flag and the config-load error are mirrored in the
 * same way.
 */
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;


namespace Welletec.Cloud.UI.ViewModels;
public class SystrayIconViewModel : ReactiveObject, IEnableMetricsEventManager
{
    private readonly AppDataContext _context;
    private readonly IStoragePlanProvider _storagePlanProvider;
    private readonly IUploadDelayer _uploadDelayer;
    private readonly ISysTrayNotifications _sysTrayNotifications;
    private readonly ObservableAsPropertyHelper<SystrayIcons> _systrayIcon;
    private readonly ObservableAsPropertyHelper<bool?> _configLoadErrors;
    private readonly ObservableAsPropertyHelper<bool> _isUserInGracePeriod;
    private bool _isNetworkAvailable;

    public SystrayIconViewModel(AppDataContext context, IStoragePlanProvider planProvider, IUploadDelayer uploadDelayer)
    {
        _context = context;
        _storagePlanProvider = planProvider;
        _uploadDelayer = uploadDelayer;
        _sysTrayNotifications = _context.ClientStatus.SysTrayNotifications;
        var mainThread = RxApp.MainThreadScheduler;
        // The new DateWhenArchiveCloud value is ignored; each change only prompts a fresh read of
        // the plan provider's grace-period flag.
        this.WhenAnyValue(x => x._context.UserSettings.DateWhenArchiveCloud)
            .Select(_ => _storagePlanProvider.IsUserInGracePeriod)
            .ToProperty(this, x => x.IsUserInGracePeriod, out _isUserInGracePeriod, false, mainThread);

        // Throttle delays only the published icon. IconFromState, with its network flag, metrics
        // and cleanup, runs at once on every input change, even when that icon is later dropped.
        this.WhenAnyValue(
                x => x._context.ClientStatus.CurrentAppState,
                x => x._context.ClientStatus.CurrentSyncState,
                x => x.IsUserInGracePeriod,
                x => x._context.ClientStatus.CurrentPlanInfo.IsContactsOnly,
                x => x._sysTrayNotifications.HighPriorityNotification,
                x => x._uploadDelayer.IsUploadAllowed,
                IconFromState)
            .DistinctUntilChanged()
            .Throttle(TimeSpan.FromSeconds(2))
            .ToProperty(this, x => x.SystrayIcon, out _systrayIcon, false, mainThread);

        this.WhenAnyValue(x => x._context.ConfigLoadError)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.ConfigLoadErrors, out _configLoadErrors, _context.ConfigLoadError, false, mainThread);
    }


    private SystrayIcons IconFromState(AppStates appState, SyncStates syncState, bool isUserInGracePeriod,
        bool isContactsOnly, SysTrayToastNotification notification, bool isUploadAllowed)
    {
        IsNetworkAvailable = notification != SysTrayToastNotification.NoInternetConnection;

        // && binds tighter than ||. A contacts-only plan therefore shows the error icon only when
        // the provider also reports a grace period, and that is read live rather than from the
        // parameter.
        if (isUserInGracePeriod || isContactsOnly && _storagePlanProvider.IsUserInGracePeriod
                                || notification.IsErrorIcon)
        {
            return SystrayIcons.Error;
        }

        // This is reached only when no error icon was chosen, and it calls Cleanup again on every
        // evaluation while the token stays cancelled.
        if (_context.LogInCancellationToken.IsCancellationRequested)
        {
            _uploadDelayer.Cleanup();
        }

        // ShowWarningIcon defaults to true. A notification that sets it to false suppresses the
        // warning even when uploads are blocked, and the icon then comes from the app state.
        if ((notification.IsWarningIcon || !isUploadAllowed) && notification.GetProperty("ShowWarningIcon", true))
        {
            return SystrayIcons.Warning;
        }

        // Metrics are recorded only in the Running state; every other app state shows
        // the error icon.
        switch (appState)
        {
            case AppStates.Running:
                CreateBackupMetricEventBasedOnSyncState(syncState);
                return IconFromSyncState(syncState);
            case AppStates.NoStorageLeft or AppStates.NotLoggedIn or AppStates.Locked or AppStates.NotInstalled or AppStates.Migrating or AppStates.SyncDisabled:
            default:
                return SystrayIcons.Error;
        }
    }

    /// <summary>
    /// Up, LargeUpload and FullRescan start the Backup event or reuse an existing one. Downloading
    /// ends it. Other states, including DownloadAndUp, leave it untouched.
    /// </summary>
    private void CreateBackupMetricEventBasedOnSyncState(SyncStates syncState)
    {
        switch (syncState)
        {
            case SyncStates.FullRescan or SyncStates.LargeUpload or SyncStates.Up:
                this.GetOrCreateStartEventInfo(MetricsEvent.Backup);
                break;
            case SyncStates.Downloading:
                this.GetStartEventInfo(MetricsEvent.Backup).End();
                break;
        }
    }

    private SystrayIcons IconFromSyncState(SyncStates syncState)
    {
        // state combinations -> NamedSyncStates -> Images
        return syncState switch
        {
            SyncStates.Downloading => SystrayIcons.Downloading,
            SyncStates.FullRescan or SyncStates.LargeUpload or SyncStates.Up or SyncStates.DownloadAndUp => SystrayIcons.Uploading,
            SyncStates.Error => SystrayIcons.Error,
            _ => SystrayIcons.Default
        };
    }

    public SystrayIcons SystrayIcon => _systrayIcon.Value;
    public bool? ConfigLoadErrors => _configLoadErrors.Value;
    public bool IsUserInGracePeriod => _isUserInGracePeriod.Value;

    /// <summary>
    /// This is set only by IconFromState. It is false only while the high-priority notification is
    /// NoInternetConnection, and it raises a change notification only when the value flips.
    /// </summary>
    public bool IsNetworkAvailable
    {
        get => _isNetworkAvailable;
        private set => this.RaiseAndSetIfChanged(ref _isNetworkAvailable, value);
    }
}
