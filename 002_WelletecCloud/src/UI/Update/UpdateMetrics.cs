/*
 * Publishes update-related metrics events and keeps the attempt counters stored in UpdateSettings.
 * NewUpdateAvailable resets the manual and begin-update counters to zero and BeginUpdate
 * increments the begin counter. The card-publishing methods that report attempts increment the
 * manual counter before sending it, so reported attempt numbers count from 1 after each reset.
 * PublishUpdateResult sends a stored outcome once and then clears its flag. Every event goes
 * through IMetricsEventManager with Guid.Empty, and wherever a target version is reported it is
 * read from the latest installer at publish time.
 */
using System;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Abstractions;
using Splat;
namespace Welletec.Cloud.UI.Update;

public class UpdateMetrics : IEnableLogger
{
    /// <summary>
    /// Mode values for the events; OriginationFallback is the fixed mode of
    /// PublishFailedViewDismissOrUpdate.
    /// </summary>
    public const string OriginationAvailable = "available";
    public const string OriginationMandatory = "mandatory";
    public const string OriginationFallback = "fallback";
    public const string OriginationSettings = "settings";
    public const string OriginationSilent = "silent";

    public UpdateMetrics(
    IMetricsEventManager metricsEventManager,
    InstallerDownloader installerDownloader,
    UpdateSettings updateSettings,
    IPlatform platform)
    {
        this._metricsEventManager = metricsEventManager;
        this._installerDownloader = installerDownloader;
        this._updateSettings = updateSettings;
        this._platform = platform;
    }

    /// <summary>
    /// Resetting both counters makes attempts for the new update start again from zero.
    /// </summary>
    public void NewUpdateAvailable()
    {
        this._updateSettings.ManualUpdatesAttempts = 0;
        this._updateSettings.BeginUpdateAttempts = 0;
    }

    public void BeginUpdate()
    {
        this._updateSettings.BeginUpdateAttempts++;
    }

    /// <summary>
    /// Example: after NewUpdateAvailable, the first call sends ATTEMPT 1 and the second sends 2,
    /// because the increment happens before the event is built.
    /// </summary>
    public void PublishUpdateViewDismissOrUpdate(string originatesFrom, bool updateOrDismiss)
    {
        this._updateSettings.ManualUpdatesAttempts++;
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.UpdateCardShown,
            Guid.Empty,
            this.GetSuccessMessage(updateOrDismiss),
            (MetricsEventProperties.MODE, originatesFrom),
            (MetricsEventProperties.UPDATE_TO_VERSION, this._installerDownloader.GetLatestInstaller().AvailableSemanticVersion.ToString()),
            (MetricsEventProperties.ATTEMPT, this._updateSettings.ManualUpdatesAttempts));
    }

    /// <summary>
    /// Unlike the other card methods, this neither increments nor reports an attempt count.
    /// </summary>
    public void PublishFailedViewDismissOrUpdate (bool updateOrDismiss)
    {
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.UpdateCardShown,
            Guid.Empty,
            this.GetSuccessMessage(updateOrDismiss),
            (MetricsEventProperties.MODE, OriginationFallback),
            (MetricsEventProperties.UPDATE_TO_VERSION, this._installerDownloader.GetLatestInstaller().AvailableSemanticVersion.ToString()));
    }

    public void PublishUpdateResult()
    {
        this.Log().Info($"NeedToPublishUpdateState:{this._updateSettings.NeedToPublishUpdateResult}");
        this.Log().Info($"IsUpdateSuccessful:{this._updateSettings.IsUpdateSuccessful}");
        
        // The flag is cleared only after the event is created, so the result is sent once each
        // time the flag is set; when it is false, only the two log lines above are written.
        if (this._updateSettings.NeedToPublishUpdateResult)
        {
            // ATTEMPT here is BeginUpdateAttempts, the number of BeginUpdate calls since the last
            // reset.
            this._metricsEventManager.CreateSingleEventInfo(
                MetricsEvent.AutoUpdate,
                Guid.Empty,
                GetSuccessMessage(this._updateSettings.IsUpdateSuccessful),
                (MetricsEventProperties.MODE, this._updateSettings.UpdateOrigin),
                (MetricsEventProperties.UPDATE_FROM_VERSION, this._updateSettings.UpdateFromVersion.ToString()),
                (MetricsEventProperties.UPDATE_TO_VERSION, this._updateSettings.UpdateToVersion.ToString()),
                (MetricsEventProperties.ATTEMPT, this._updateSettings.BeginUpdateAttempts));

            this._updateSettings.NeedToPublishUpdateResult = false;
        }
      
    }

    public void PublishUpdateCardVisibility(string originatesFrom)
    {
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.UpdateCardVisible,
            Guid.Empty,
            false,
            (MetricsEventProperties.UPDATE_TO_VERSION, this._installerDownloader.GetLatestInstaller().AvailableSemanticVersion.ToString()),
            (MetricsEventProperties.MODE, originatesFrom));
    }

    public void PublishReleaseNotes(string releaseNotesScreen)
    {
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.OpenReleaseNotes,
            Guid.Empty,
            false,
            (MetricsEventProperties.ENTRY_SOURCE, releaseNotesScreen),
            (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, this._platform.GetWebViewBrowserVersion()),
            (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, this._platform.GetWebViewAssemblyVersion()));
    }

    public void PublishCheckForUpdates(string source)
    {
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.CheckForUpdates,
            Guid.Empty,
            false,
            (MetricsEventProperties.SOURCE, source));
    }

    /// <summary>
    /// Shares the ManualUpdatesAttempts counter with PublishUpdateViewDismissOrUpdate and
    /// additionally reports whether silent auto-update is enabled as the checkbox state.
    /// </summary>
    public void PublishUpdateViewUpdate(string originatesFrom, bool updateOrDismiss)
    {
        this._updateSettings.ManualUpdatesAttempts++;
        this._metricsEventManager.CreateSingleEventInfo(
            MetricsEvent.UpdateCardShown,
            Guid.Empty,
            GetSuccessMessage(updateOrDismiss),
            (MetricsEventProperties.MODE, originatesFrom),
            (MetricsEventProperties.UPDATE_TO_VERSION, this._installerDownloader.GetLatestInstaller().AvailableSemanticVersion.ToString()),
            (MetricsEventProperties.ATTEMPT, this._updateSettings.ManualUpdatesAttempts),
            (MetricsEventProperties.AUTOMATIC_UPDATE_CHECKBOX, this._updateSettings.IsSilentAutoUpdateEnabled ?
                AutomaticUpdateCheckboxStates.Selected.Name : AutomaticUpdateCheckboxStates.NotSelected.Name));
    }
    
    /// <summary>
    /// Maps true to Success and false to Failure.
    /// </summary>
    private MetricsEventOperationResult GetSuccessMessage(bool isSuccessful)
    {
        if (!isSuccessful)
        {
            return MetricsEventOperationResult.Failure;
        }

        return MetricsEventOperationResult.Success;
    }
    
    /// <summary>
    /// Dependencies set once in the constructor.
    /// </summary>
    private readonly IMetricsEventManager _metricsEventManager;
    private readonly InstallerDownloader _installerDownloader;
    private readonly UpdateSettings _updateSettings;
    private readonly IPlatform _platform;
}
