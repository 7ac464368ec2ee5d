/*
 * Runs one background loop that waits for a network config with an update URL, compares the
 * server's update version with the installed client, downloads a newer installer and publishes the
 * result through the observable UpdateAvailable and CurrentUpdaterStatus properties. Between
 * checks the loop waits in short cancellable delays and starts a silent update when the silent
 * updater asks for one. Wake-up, menu and About triggers record their kind in _updateCheckType and
 * cancel _cancellationSource, which cuts the current wait short so the loop checks again at once.
 * StartCheckingForUpdates must be called to start the loop; the trigger methods do not start it
 * themselves.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;

namespace Welletec.Cloud.UI.Update;

public class UpdateManager : ReactiveObject
{
    private readonly Cloud.UI.Models.AppDataContext _appDataContext;
    private readonly Cloud.Abstractions.IFeatureValueProvider _featureValueProvider;
    private readonly InstallerDownloader _installerDownloader;
    private readonly SilentAutoUpdater _silentAutoUpdater;
    private readonly Cloud.Net.ClientInfo _clientInfo;
    private readonly UpdateInstaller _updateInstaller;
    private readonly UpdateMetrics _updateMetrics;
    private readonly Cloud.SharedModel.Services.UpdateStatesManager _updateStatesManager;
    private readonly Cloud.SharedModel.Services.NetworkConfigUpdater _networkConfigUpdater;
    private readonly AppSettings _appSettings;
    private readonly Cloud.SharedModel.Services.UpdateSettings _updateSettings;
    private readonly Cloud.Abstractions.INetworkEventsListener _networkEventsListener;
    private Cloud.SharedModel.ToolbarManager _toolbarManager;

    public UpdateManager(Cloud.UI.Models.AppDataContext appDataContext,
        Cloud.Abstractions.IFeatureValueProvider featureValueProvider,
        InstallerDownloader installerDownloader,
        SilentAutoUpdater silentAutoUpdater,
        Cloud.Net.ClientInfo clientInfo,
        UpdateInstaller updateInstaller,
        UpdateMetrics updateMetrics,
        Cloud.SharedModel.Services.UpdateStatesManager updateStatesManager,
        Cloud.SharedModel.Services.NetworkConfigUpdater networkConfigUpdater,
        AppSettings appSettings,
        Cloud.SharedModel.Services.UpdateSettings updateSettings,
        Cloud.Abstractions.INetworkEventsListener networkEventsListener,
        Cloud.SharedModel.ToolbarManager toolbarManager,
        IPlatformUpdateInstaller platformUpdateInstaller)
    {
        _appDataContext = appDataContext;
        _featureValueProvider = featureValueProvider;
        _installerDownloader = installerDownloader;
        _silentAutoUpdater = silentAutoUpdater;
        _clientInfo = clientInfo;
        _updateInstaller = updateInstaller;
        _updateMetrics = updateMetrics;
        _updateStatesManager = updateStatesManager;
        _networkConfigUpdater = networkConfigUpdater;
        _appSettings = appSettings;
        _updateSettings = updateSettings;
        _networkEventsListener = networkEventsListener;
        _toolbarManager = toolbarManager;
        _platformUpdateInstaller = platformUpdateInstaller;
        // Routes the client's wake-up event into SystemWokenUp, which interrupts the loop's wait.
        clientInfo.SystemWokenUp += SystemWokenUp;
    }

    /// <summary>
    /// Cancelled by the trigger methods to interrupt a delay in the loop; the loop swaps in a fresh
    /// source after each cancellation, since a cancelled source cannot be reused.
    /// </summary>
    private CancellationTokenSource _cancellationSource = new();

    private bool _updateAvailable;

    public bool UpdateAvailable
    {
        get => _updateAvailable;
        set => this.RaiseAndSetIfChanged(ref _updateAvailable, value);
    }

    private UpdateStatus _currentUpdaterStatus;

    public UpdateStatus CurrentUpdaterStatus
    {
        get => _currentUpdaterStatus;
        set => this.RaiseAndSetIfChanged(ref _currentUpdaterStatus, value);
    }

    /// <summary>
    /// Starts as AppStart, the enum's first value, and is reset to AppStart after an up-to-date
    /// result or a rejected installer, so menu-only UI appears once per request.
    /// </summary>
    private UpdateCheckType _updateCheckType;

    public void SystemWokenUp()
    {
        _updateCheckType = UpdateCheckType.Wakeup;
        // The flag makes WaitForNetworkConfig pause two minutes and is passed to the silent
        // updater; the wait loop clears it after its first completed delay.
        _hasSystemWokenUp = true;
        // The running loop takes the cancel and checks again; _isStarted stays set while it runs.
        _cancellationSource?.Cancel();
    }

    public void StartCheckingUpdateManually()
    {
        _updateCheckType = UpdateCheckType.Menu;
        _cancellationSource?.Cancel();
    }

    public void StartCheckingUpdateAbout()
    {
        _updateCheckType = UpdateCheckType.About;
        // Only the About trigger sets the status at once, before the loop reacts.
        CurrentUpdaterStatus = UpdateStatus.CheckingUpdate;
        _cancellationSource?.Cancel();
    }

    private bool _hasSystemWokenUp;
    private bool _isStarted;
    private readonly object _startedLock = new object();
    private readonly IPlatformUpdateInstaller _platformUpdateInstaller;

    public void StartCheckingForUpdates()
    {
        // When the platform reports the client is not eligible, the loop is not started; menu and
        // About requests still get an up-to-date status and the update card.
        if (!_platformUpdateInstaller.IsEligibleForUpdate())
        {
            if (_updateCheckType is UpdateCheckType.About or UpdateCheckType.Menu)
            {
                CurrentUpdaterStatus = UpdateStatus.UpToDate;
                ShowUpdateCard();
            }
            return;
        }

        // The status is set even when a loop is already running.
        CurrentUpdaterStatus = UpdateStatus.CheckingUpdate;
        // The lock makes the test and set of _isStarted atomic, so concurrent callers start at
        // most one loop; nothing in this class clears the flag.
        lock (_startedLock)
        {
            if (_isStarted)
                return;

            _isStarted = true;
        }

        Task.Run(async () =>
        {
            _installerDownloader.RemoveOldInstallers(_clientInfo.Version);
            // For any trigger other than Menu, global settings are refreshed first, and Wait
            // blocks this background task until that finishes.
            if (_updateCheckType != UpdateCheckType.Menu)
                _networkConfigUpdater.UpdateGlobalSettingsAsync(true).Wait();

            while (true)
            {
                try
                {
                    Cloud.Core.NetworkConfig config = await WaitForNetworkConfig()
                        .ConfigureAwait(false);
                    // Without network, the check is skipped but the wait period below still
                    // applies.
                    if (_networkEventsListener.VerifyNetworkAvailability())
                    {
                        await config
                            .ReloadDesktopUpdate(_appDataContext.AppCancellationToken).ConfigureAwait(true);
                        await DownloadInstallerWhenNewVersionAvailableAsync(config.Update)
                            .ConfigureAwait(false);
                    }

                    // A positive AutoUpdateInterval feature value overrides the server's period;
                    // see GetWaitPeriod.
                    TimeSpan waitPeriod = GetWaitPeriod(config.Config.UpdateCheckPeriodMinutes);
                    this.Log().Info($"Next check for update on {DateTime.Now.Add(waitPeriod):MMM dd yyyy, hh:mm tt}");

                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // The wait is split into ticks of UpdateWatchSeconds, so the silent-update
                    // check runs regularly and a cancel lands within one delay; 360 minutes with
                    // 30-second ticks is about 720 ticks.
                    while (stopwatch.Elapsed < waitPeriod)
                    {
                        if (_silentAutoUpdater.ShouldStartSilentUpdate(_hasSystemWokenUp))
                        {
                            _updateInstaller.UpdateSilentlyAndRestart("silent");
                            // Leaves the wait loop; this exception is not a TaskCanceledException,
                            // so the general handler below logs it and pauses 30 minutes.
                            throw new OperationCanceledException("Silent Update Begins");
                        }
                        await Task.Delay(
                                TimeSpan.FromSeconds(_appSettings.UpdateWatchSeconds),
                                _cancellationSource.Token)
                            .ConfigureAwait(false);
                        _hasSystemWokenUp = false;
                    }

                    // Reached only when the full period elapses without a cancel; an interrupted
                    // wait skips the metric and AutoReload and checks again at once.
                    _updateMetrics.PublishCheckForUpdates(_updateCheckType.ToString());
                    await _networkConfigUpdater.AutoReload();
                }
                catch (TaskCanceledException)
                {
                    // A trigger's cancel arrives here through a cancellable Task.Delay; the fresh
                    // source lets the next iteration's delays be cancelled again.
                    _cancellationSource = new();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Exception occurred while Checking Updates Periodically.");
                    // Any other failure retries after a fixed 30 minutes; this delay takes no
                    // token, so triggers cannot shorten it.
                    TimeSpan waitPeriod = TimeSpan.FromMinutes(30);
                    this.Log().Info($"Next check for update on {DateTime.Now.Add(waitPeriod):MMM dd yyyy, hh:mm tt}");
                    await Task.Delay(waitPeriod);
                }
            }
        }, _appDataContext.AppCancellationToken);
    }

    private async Task<Cloud.Core.NetworkConfig> WaitForNetworkConfig()
    {
        // After a wake-up the check is held back two minutes; a further trigger during that delay
        // cancels it and restarts the iteration.
        if (_hasSystemWokenUp)
            await Task.Delay(TimeSpan.FromMinutes(2), _cancellationSource.Token)
                .ConfigureAwait(false);

        var config = _appDataContext.NetworkConfig;
        // Polls every 500 ms, with no timeout or token, until NetworkConfig carries a non-blank
        // update URL, re-reading the property on each pass.
        while (string.IsNullOrWhiteSpace(config?.Update?.UpdateUrl))
        {
            await Task.Delay(500);
            config = _appDataContext.NetworkConfig;
        }

        return config;
    }

    private void ShowUpdateCard()
    {
        _appDataContext.ClientStatus.SysTrayNotifications.Show(Cloud.Abstractions.SysTrayToastNotification.UpdateCompleteOrUptoDate);
        _toolbarManager.ShowToolbar();
        _updateSettings.SetUpdateCardShown();
    }

    private async Task DownloadInstallerWhenNewVersionAvailableAsync(
        Cloud.Net.Http.Network.ApplicationUpdate updateConfig)
    {
        try
        {
            // Version.Parse throws on a missing or malformed version; the catch below logs it and
            // leaves the status unchanged.
            var updateVersion = Version.Parse(updateConfig.UpdateVersion);
            var latestMandatoryVersion = Version.Parse(updateConfig.LatestMandatoryVersion);
            this.Log().Info($"Checked for update. version on server {updateVersion}, installed version {_clientInfo.Version}");
            // Equal versions count as up to date; only a Menu request shows the card here, and the
            // trigger then resets to AppStart.
            if (updateVersion <= _clientInfo.Version)
            {
                this.Log().Info($"No need to update, client version up to date");
                CurrentUpdaterStatus = UpdateStatus.UpToDate;
                if (_updateCheckType == UpdateCheckType.Menu)
                {
                    ShowUpdateCard();
                }
                _updateCheckType = UpdateCheckType.AppStart;
                return;
            }

            CurrentUpdaterStatus = UpdateStatus.GettingUpdate;

            // The result only gates the metric and state reset below; the version check and
            // availability flags use whatever GetLatestInstaller reports.
            bool downloaded = await _installerDownloader.DownloadInstallerAsync(updateConfig.UpdateUrl, updateVersion);

            var (latestInstaller, version) = _installerDownloader.GetLatestInstaller();
            var installerMsiVersion = _platformUpdateInstaller.RetrieveInstallerVersion(latestInstaller);
            // The installer on disk must be at least the advertised version; server 2.5.0 with a
            // 2.4.0 installer cancels, reports up to date and clears UpdateAvailable.
            if (installerMsiVersion < updateVersion)
            {
                this.Log().Info(
                    $"Cancelling the update. Expected version:{updateVersion}, downloaded version:{installerMsiVersion}.");
                CurrentUpdaterStatus = UpdateStatus.UpToDate;
                _updateCheckType = UpdateCheckType.AppStart;
                _installerDownloader.RemoveOldInstallers(updateVersion);
                UpdateAvailable = false;
                return;
            }

            if (downloaded)
            {
                _updateMetrics.NewUpdateAvailable();
                _updateStatesManager.ResetUpdateState("NewUpdateDownloaded");
            }
            // Mandatory when the installed client is below the latest mandatory version or the
            // server flags it; installed 2.3.0 with mandatory 2.4.0 gives true whatever
            // IsMandatory says.
            bool isMandatory = latestMandatoryVersion > _clientInfo.Version || updateConfig.IsMandatory;
            _updateStatesManager.UpdateAvailable(isMandatory);
            CurrentUpdaterStatus = UpdateStatus.UpdateAvailable;
            _updateStatesManager.IsCheckDoneForNewUpdateAndMandatoryUpdate = true;
            UpdateAvailable = true;

            if (_updateCheckType == UpdateCheckType.Menu)
            {
                _toolbarManager.ShowToolbar();
            }
            this.Log().Info($"UpdatedVersion {updateVersion}");
            this.Log().Info($"IsNewUpdateAvailable {_updateStatesManager.IsUpdateAvailable}");
            this.Log().Info($"IsMandatoryUpdateAvailable {_updateStatesManager.IsMandatoryUpdateAvailable}");
        }
        catch (Exception ex)
        {
            this.Log().Error(ex);
        }
    }

    private TimeSpan GetWaitPeriod(int waitMinutes)
    {
        // Server 120 with feature 0 gives 120 minutes, and feature 60 gives 60; a server value of
        // zero or less with feature 0 falls back to 360.
        var updateCheckPeriod = _featureValueProvider.GetFeatureValue<int>("AutoUpdateInterval");
        if (updateCheckPeriod > 0)
        {
            waitMinutes = updateCheckPeriod;
        }

        if (waitMinutes <= 0)
        {
            this.Log()
                .Error("Getting 0 from Config for auto update check, setting default value");
            waitMinutes = 360;
        }

        this.Log().Info($"Next check for update on {DateTime.Now.AddMinutes(waitMinutes):MMM dd yyyy, hh:mm tt}");
        return TimeSpan.FromMinutes(waitMinutes);
    }

    /// <summary>
    /// Values the UI sees through CurrentUpdaterStatus; None is the default before any check sets
    /// it.
    /// </summary>
    public enum UpdateStatus
    {
        None,
        CheckingUpdate,
        GettingUpdate,
        UpdateAvailable,
        UpToDate,
    }

    private enum UpdateCheckType
    {
        AppStart,
        Menu,
        About,
        Auto,
        Wakeup
    }
}
