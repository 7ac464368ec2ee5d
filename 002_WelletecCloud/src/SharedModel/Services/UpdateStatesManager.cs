/*
 * Tracks the client's update lifecycle in persisted UpdateSettings and turns it into system-tray
 * notifications. BeginUpdateToVersion sets the stored UpdateState to Started before an update. On
 * the next launch, InitializeUpdateState moves it to Completed or Failed. Showing or dismissing
 * notifications then moves it to None or Dismissed, and most read-only flags are views of that
 * state. IsUpdateAvailable and IsMandatoryUpdateAvailable are in-memory reactive properties that
 * UpdateAvailable sets and that raise change notifications. Each state change is logged to both
 * the Splat logger and a dedicated NLog logger.
 */
using NLog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using ReactiveUI;
using Splat;
using System;
using System.Linq;

namespace Welletec.Cloud.SharedModel.Services;

public class UpdateStatesManager: ReactiveObject
{
    private static readonly NLog.Logger UpdaterLog = NLog.LogManager.GetCurrentClassLogger();

    private bool _isUpdateAvailable;
    private bool _isMandatoryUpdateAvailable;
    private bool _isCheckDoneForNewUpdateAndMandatoryUpdate;
    private readonly ClientInfo _clientInfo;
    private readonly UpdateSettings _settings;
    private readonly IPlatform _platform;
    private readonly ClientStatus _clientStatus;
    private readonly AppDataContext _context;
    private readonly UpdateMetrics _updateMetrics;
    private readonly ToolbarManager _toolbarManager;

    public UpdateStatesManager(UpdateSettings settings, IPlatform platform, ClientInfo clientInfo, ClientStatus clientStatus, AppDataContext context, UpdateMetrics updateMetrics, ToolbarManager toolbarManager)
    {
        _context = context;
        _clientInfo = clientInfo;
        _settings = settings;
        _platform = platform;
        _clientStatus = clientStatus;
        _updateMetrics = updateMetrics;
        _toolbarManager = toolbarManager;
    }

    public bool IsUpdateRefreshNabTokensNeeded => _settings.IsRefreshNabTokensTobeUpdates();

    public bool IsUpdateToNewRefreshTokenAPI => _settings.IsUpdateToNewRefreshTokenAPI();

    public bool CanMigrateFromIsolatedStorage => _settings.CanMigrateFromIsolatedStorage();

    public bool CanMigrateToSecureStorage => _settings.CanMigrateToSecureStorage();

    public bool IsFrom242 => _settings.IsFrom242();

    public bool IsUpdateStarted => _settings.UpdateState == UpdateStates.Started;

    public bool IsFailedUpdateDismissed => _settings.UpdateState == UpdateStates.Dismissed;

    public bool IsUpdateFailed => _settings.UpdateState == UpdateStates.Failed;

    public bool IsUpdateSuccessful => _settings.UpdateState == UpdateStates.Completed;

    public bool IsReturnedFromUpdate => _settings.UpdateState == UpdateStates.Failed ||
                                        _settings.UpdateState == UpdateStates.Completed;

    public bool ShouldUpdateManually => _settings.UpdateState == UpdateStates.Failed ||
                                        _settings.UpdateState == UpdateStates.Dismissed;

    /// <summary>
    /// True only when the completed update was started with the origin string exactly "silent",
    /// compared case-sensitively.
    /// </summary>
    public bool IsSuccessfulSilentUpdate => _settings.UpdateState == UpdateStates.Completed &&
                                            _settings.UpdateOrigin == "silent";

    public bool IsUpdateAvailable
    {
        get { return _isUpdateAvailable; }
        private set { this.RaiseAndSetIfChanged(ref _isUpdateAvailable, value); }
    }

    public bool IsMandatoryUpdateAvailable
    {
        get { return _isMandatoryUpdateAvailable; }
        private set { this.RaiseAndSetIfChanged(ref _isMandatoryUpdateAvailable, value); }
    }

    public bool IsCheckDoneForNewUpdateAndMandatoryUpdate
    {
        get { return _isCheckDoneForNewUpdateAndMandatoryUpdate; }
        set { this.RaiseAndSetIfChanged(ref _isCheckDoneForNewUpdateAndMandatoryUpdate, value); }
    }

    public void UpdateAvailable(bool isMandatoryUpdateAvailable)
    {
        // While an update is in progress nothing is changed, so the flags and notifications from
        // before the start stay as they are.
        if (IsUpdateStarted)
        {
            return;
        }
        IsMandatoryUpdateAvailable = isMandatoryUpdateAvailable;
        // A failed update hides availability. For example, take UpdateState None, a mandatory
        // update, a passing show-interval check and silent updates off: IsUpdateAvailable becomes
        // true and the MandatoryUpdate toast is shown. With silent updates on, the flag is still
        // true but no toast appears.
        IsUpdateAvailable = !IsUpdateFailed;
        var isEnoughTimePassedToShowNotification = Locator.Current.GetService<UpdateAvailableViewModel>().CheckTimeToShowNormalUpdate() 
                                                   && !_settings.IsSilentAutoUpdateEnabled;
        bool showUpdateNotification = IsUpdateAvailable && isEnoughTimePassedToShowNotification;
        SysTrayToastNotification updateNotification = isMandatoryUpdateAvailable ?
                                          SysTrayToastNotification.MandatoryUpdate :
                                          SysTrayToastNotification.UpdateAvailable;

        // Only the UpdateAvailable toast is cleared here, before either branch below may show a
        // replacement; a MandatoryUpdate toast already shown is left in place.
        _clientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.UpdateAvailable);
        if (IsUpdateFailed)
        {
            _clientStatus.SysTrayNotifications.Show(SysTrayToastNotification.UpdateFailed);
            return;
        }

        if (showUpdateNotification)
        {
            _clientStatus.SysTrayNotifications.Show(updateNotification);
        }
    }

    public void UpdateAvailable()
    {
        // Re-runs the check with the mandatory flag from the previous call, which is false if
        // UpdateAvailable(bool) was never called.
        UpdateAvailable(IsMandatoryUpdateAvailable);
    }

    public void BeginUpdateToVersion(Version version, string originatesFrom)
    {
        LogState($"{nameof(BeginUpdateToVersion)}: {version}");
        _settings.UpdateOrigin = originatesFrom;
        _settings.UpdateToVersion = version;
        _settings.UpdateFromVersion = _clientInfo.Version;
        // The state is written last, after the origin and both versions, so a Started state found
        // on the next launch comes with the versions it is checked against.
        _settings.UpdateState = UpdateStates.Started;
    }

    public void ResetUpdateState(string reason)
    {
        LogState("ResetUpdateState: " + reason);
        _settings.UpdateState = UpdateStates.None;
    }

    public void InitializeUpdateState()
    {
        // Enters the result check when the last run left Started or Failed, or when the legacy
        // check finds the running version newer than LastVersion. A Failed state is therefore
        // checked again on each launch until the versions match or the state is changed.
        if (IsLaunchedAfterUpdate() || IsLaunchedAfterUpdateFromLegacy())
        {
            bool wasUpdateSuccessful = WasUpdateSuccessful();
            ResetPublishUpdateResultTask(wasUpdateSuccessful);
            if (wasUpdateSuccessful)
            {
                _settings.ResetPostUpdateTasks();
                LogState("UpdateSuccess => UpdateCompleted");
                _settings.UpdateState = UpdateStates.Completed;
                _platform.RemoveDesktopShortcut();
            }
            else
            {
                LogState("UpdateFailed");
                _settings.UpdateState = UpdateStates.Failed;
            }
        }
        else if(_settings.UpdateState == UpdateStates.Completed)
        {
            // This will handle the case when the user didn't choose to dismiss the card in stage 2 and chose to update or chose not to update
            ResetUpdateState("CompletedViewShownOnLastRun");
        }
    }

    private bool IsLaunchedAfterUpdate()
    {
        bool isLaunchedAfterUpdate = _settings.UpdateState == UpdateStates.Started || _settings.UpdateState == UpdateStates.Failed;
        LogState($"{nameof(IsLaunchedAfterUpdate)}: {isLaunchedAfterUpdate}");
        return isLaunchedAfterUpdate;
    }

    [Obsolete("Remove this logic after 22.7")]
    public bool IsLaunchedAfterUpdateFromLegacy()
    {
        // True only when LastVersion is recorded and the current version is newer than it.
        return Version.TryParse(_clientInfo.LastVersion, out var lastVersion) && _clientInfo.Version > lastVersion;
    }

    private bool WasUpdateSuccessful()
    {
        // Version equality compares all four components, so the running version must match the
        // stored target exactly; the legacy check alone also counts as success.
        bool wasUpdateSuccessful = _clientInfo.Version == _settings.UpdateToVersion || IsLaunchedAfterUpdateFromLegacy();
        LogState($"{nameof(WasUpdateSuccessful)}: {wasUpdateSuccessful} expectedVersion:{_settings.UpdateToVersion}, actualVersion:{_clientInfo.Version}, clientInfo.LastVersion:{_clientInfo.LastVersion}");
        return wasUpdateSuccessful;
    }

    private void ResetPublishUpdateResultTask(bool wasUpdateSuccessful)
    {
        _settings.NeedToPublishUpdateResult = true;
        _settings.IsUpdateSuccessful = wasUpdateSuccessful;
    }

    private void LogState(string message)
    {
        this.Log().Info("UpdateStatesManager | " + message);
        UpdaterLog.Info("UpdateStatesManager | " + message);
    }

    public void DismissNotification(SysTrayToastNotification notification)
    {
        if (notification == SysTrayToastNotification.UpdateFailed)
        {
            LogState("DismissUpdate");
            // Dismissed keeps ShouldUpdateManually true but makes IsUpdateFailed false, so
            // ShowUpdateNotifications no longer re-shows the failure toast.
            _settings.UpdateState = UpdateStates.Dismissed;
        }
        else if (notification == SysTrayToastNotification.UpdateCompleteOrUptoDate)
        {
            ResetUpdateState("DismissCompletedView");
        }

        // The toast is removed for every notification passed in, including ones that change no
        // state.
        _clientStatus.SysTrayNotifications.Remove(notification);
    }

    public void DismissUpdateAvailableNotification() =>
        _clientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.UpdateAvailable);

    public void ShowCompletedOrFailedView()
    {
        ShowUpdateNotifications();
        if (_settings.UpdateState == UpdateStates.Completed)
        {
            // Completed is reset only after its notification is shown, so the completed toast
            // appears once; a Failed state is kept and shows again on later calls.
            ResetUpdateState("UpdateCompleteNotificationShown");
        }
    }

    public void ShowUpdateNotifications()
    {
        // Only a Failed or Completed state produces a toast; every other state leaves the tray
        // untouched.
        if (!IsReturnedFromUpdate)
        {
            return;
        }

        var notification = SysTrayToastNotification.None;
        if (IsUpdateFailed)
        {
            _clientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.MandatoryUpdate,
                SysTrayToastNotification.UpdateAvailable);
            // Reports the update card visibility metric with the value "fallback" when the failure
            // toast is about to be shown.
            _updateMetrics.PublishUpdateCardVisibility("fallback");
            notification = SysTrayToastNotification.UpdateFailed;
        }
        else if (IsUpdateSuccessful)
        {
            this._clientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.MandatoryUpdate,
                SysTrayToastNotification.UpdateAvailable);
            notification = SysTrayToastNotification.UpdateCompleteOrUptoDate;
            _settings.SetUpdateCardShown();
            // Launch at logon is enabled only when UpdateSettings says the default is needed, and
            // ClientInfo stores the result the platform reports, so a failed enable records false.
            if (_settings.IsDefaultValueForLaunchOnStartupRequired())
            {
                _platform.TryEnableLaunchAtLogon(true, out var isEnabled);
                _context.ClientInfo.LaunchOnStartup = isEnabled;
            }
        }
        else if (_clientStatus.SysTrayNotifications.Any(x =>
                 !x.IsDismissed && x == SysTrayToastNotification.UpdateCompleteOrUptoDate))
        {
            _clientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.UpdateCompleteOrUptoDate);
        }
        if (!notification.IsNone)
        {
            _clientStatus.SysTrayNotifications.Show(notification);
        }
    }

    /// <summary>
    /// Null-safe through NetworkConfig and Carriers; returns false when either is null or when the
    /// flag is not true.
    /// </summary>
    public bool GetReleaseNotesStatus() => _context.NetworkConfig?.Carriers?.ReleaseNotesEnabled == true;

    public void EnableSilentUpdate(bool enabled)
    {
        _settings.IsSilentAutoUpdateEnabled = enabled;
    }

    public bool IsSilentUpdateEnabled()
    {
        return _settings.IsSilentAutoUpdateEnabled;
    }

}
