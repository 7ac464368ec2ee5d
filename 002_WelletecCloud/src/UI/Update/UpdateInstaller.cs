/*
 * Installs the most recent installer in one of three modes and then shuts the running app down.
 * Each public method fetches the latest installer from InstallerDownloader and passes its path to
 * the platform installer. Only afterwards does it call SetUpdateStateAndTerminateApp, which
 * records the target version and origin, counts an update attempt in UpdateMetrics, terminates the
 * app status and closes every screen.
 */
using System;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.Cloud.SharedModel.Services;
using NLog;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Update;

public class UpdateInstaller : IEnableLogger, IEnableMetricsEventManager
{
    private readonly AppDataContext _appDataContext;
    private readonly IWindowViewManager _windowManager;
    private readonly UpdateStatesManager _updateStatesManager;
    private readonly IPlatformUpdateInstaller _platformUpdateInstaller;
    private readonly InstallerDownloader _installerDownloader;
    private readonly UpdateMetrics _updateMetrics;
    /// <summary>
    /// Static NLog logger; each begin message is written both here and through the Splat logger.
    /// </summary>
    private static readonly Logger UpdaterLog = LogManager.GetCurrentClassLogger();
    public UpdateInstaller(
                        AppDataContext appDataContext,
                        IWindowViewManager windowManager,
                        UpdateStatesManager updateStatesManager,
                        IPlatformUpdateInstaller platformUpdateInstaller, 
                        InstallerDownloader installerDownloader,
                        UpdateMetrics updateMetrics)
    {
        this._appDataContext = appDataContext;
        this._windowManager = windowManager;
        this._updateStatesManager = updateStatesManager;
        this._platformUpdateInstaller = platformUpdateInstaller;
        this._installerDownloader = installerDownloader;
        this._updateMetrics = updateMetrics;
    }

    public void UpdateSilentlyAndRestart(string updateOrigin)
    {
        var latestInstaller = this._installerDownloader.GetLatestInstaller();
        this._platformUpdateInstaller.UpdateSilentlyAndRestart(latestInstaller.InstallerPath);
        this.SetUpdateStateAndTerminateApp("UpdateSilentlyAndRestart", latestInstaller.AvailableSemanticVersion, updateOrigin);
    }

    public void UpdateWithProgressBar(string updateOrigin, bool restartAfterUpdate)
    {
        var latestInstaller = this._installerDownloader.GetLatestInstaller();
        this._platformUpdateInstaller.UpdateWithProgressBar(latestInstaller.InstallerPath, restartAfterUpdate);
        this.SetUpdateStateAndTerminateApp("UpdateWithProgressBar", latestInstaller.AvailableSemanticVersion, updateOrigin);
    }
    

    public void UpdateManually(string updateOrigin, bool restartAfterUpdate)
    {
        var latestInstaller = this._installerDownloader.GetLatestInstaller();
        // Only this mode checks for a missing installer path; with a null or empty path it logs
        // and returns without installing or terminating.
        if (string.IsNullOrEmpty(latestInstaller.InstallerPath)) {
            this.Log().Info("UpdateManually: Update failed case and installer path is empty.");
            return;
        }
        this._platformUpdateInstaller.UpdateManually(latestInstaller.InstallerPath, restartAfterUpdate);
        this.SetUpdateStateAndTerminateApp("UpdateManually", latestInstaller.AvailableSemanticVersion, updateOrigin);
    }

    /// <summary>
    /// The update state is recorded and the attempt counted before the app status is terminated and
    /// the windows are closed.
    /// </summary>
    private void SetUpdateStateAndTerminateApp(string logMessage, Version updateToVersion, string originatesFrom)
    {
        var latestInstaller = this._installerDownloader.GetLatestInstaller();

        this.Log().Info($"BEGIN {logMessage}: {latestInstaller}");
        UpdaterLog.Info($"BEGIN {logMessage}: {latestInstaller}");
        // updateToVersion comes from the installer fetched by the caller, while the log lines use
        // the one fetched here.
        this._updateStatesManager.BeginUpdateToVersion(updateToVersion, originatesFrom);

        // Increments BeginUpdateAttempts in the update settings.
        this._updateMetrics.BeginUpdate();
        this._appDataContext.AppStatus.Terminate();
        this._windowManager.CloseAllScreens();
    }
}
