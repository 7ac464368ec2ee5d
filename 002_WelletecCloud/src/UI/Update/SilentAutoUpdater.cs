/*
 * Decides whether a downloaded update may be installed silently, based mainly on how long the app
 * has been idle. A stopwatch starts on construction. It restarts whenever the observed app state
 * or sync state changes to something not settled, or changes while a sync, add-location or
 * download is in progress. ShouldStartSilentUpdate requires at least five minutes on it, together
 * with other conditions, and logs each decision.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static System.TimeSpan;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.Cloud.Tools;
using System.Collections.Generic;
using Welletec.Cloud.SharedModel.Services;
using System.Diagnostics;

namespace Welletec.Cloud.UI.Update;

public class SilentAutoUpdater : IEnableLogger
{
    /// <summary>
    /// Idle threshold: with Running reached at minute 0 and no further unsettled changes, Elapsed
    /// passes five minutes at minute 5 and the idle check stops blocking.
    /// </summary>
    private static readonly TimeSpan AppIdleBeforeSilentUpdateDuration = FromMinutes(5);
    private readonly UpdateSettings _updateSettings;
    private readonly AppDataContext _appDataContext;
    private readonly IWindowViewManager _windowViewManager;
    private readonly UpdateStatesManager _updateStatesManager;
    private readonly Stopwatch _idleTime = new ();

    public SilentAutoUpdater(
                             UpdateSettings updateSettings,
                             AppDataContext appDataContext,
                             IWindowViewManager windowViewManager,
                             UpdateStatesManager updateStatesManager
                             )
    {
        this._updateSettings = updateSettings;
        this._appDataContext = appDataContext;
        this._windowViewManager = windowViewManager;
        this._updateStatesManager = updateStatesManager;
        this._idleTime.Start();
        // WhenAnyValue emits the current pair on subscription and again on each change of either
        // property; the download status is only read when one of these fires.
        _ = this
            .WhenAnyValue(x => x._appDataContext.ClientStatus.CurrentAppState, x => x._appDataContext.ClientStatus.CurrentSyncState)
            .Subscribe(x => this.AppStateChanged(x.Item1, x.Item2));
      
    }

    private void AppStateChanged(AppStates appState, SyncStates syncState)
    {
        // Settled means Running, or CheckOsMigrationPoints once a sync, upload or add-location has
        // completed.
        var isSettled = appState == AppStates.Running ||
                        (appState == AppStates.CheckOsMigrationPoints &&
                         (syncState == SyncStates.SyncSuccessful || syncState == SyncStates.UploadSuccessful || syncState == SyncStates.AddLocationComplete));

        // Any notification that is not settled, or that arrives while syncing, adding a location
        // or downloading, resets idle time to zero.
        if(!isSettled || syncState == SyncStates.Syncing || syncState == SyncStates.AddingLocation ||
            _appDataContext.DownloadStatus == DownloadStatus.DownloadInprogress)
        {
            this._idleTime.Restart();
        }
    }

    public bool ShouldStartSilentUpdate(bool wasOsInSleepMode)
    {
        // A null list is treated as no visible windows.
        var windowsNames = this._windowViewManager.GetVisibleWindowsNames() ?? new List<string>();

        // Any one of these blocks the update, including a single visible window or a sync or
        // download in progress at the moment of the call.
        if (!this._updateSettings.IsSilentAutoUpdateEnabled ||
            !this._updateStatesManager.IsUpdateAvailable ||
            this._idleTime.Elapsed < AppIdleBeforeSilentUpdateDuration ||
            windowsNames.Count > 0 || 
            this._updateStatesManager.ShouldUpdateManually ||
            this._appDataContext.ClientStatus.CurrentSyncState == SyncStates.Syncing ||
            this._appDataContext.ClientStatus.CurrentSyncState == SyncStates.AddingLocation || 
            this._appDataContext.DownloadStatus == DownloadStatus.DownloadInprogress) 
        {
            this.LogTriggerStatus(false, wasOsInSleepMode);
            return false;
        }

        // Once every blocking check has passed, a wake from sleep approves the update immediately.
        if (wasOsInSleepMode)
        {
            this.LogTriggerStatus(true, wasOsInSleepMode);
            return true;
        }

        // Re-tests the idle time and window count before approving.
        if (this._idleTime.Elapsed < AppIdleBeforeSilentUpdateDuration || windowsNames.Count > 0)
        {
            this.LogTriggerStatus(false, wasOsInSleepMode);
            return false;
        }

        this.LogTriggerStatus(true, wasOsInSleepMode);
        return true;
    }

    private void LogTriggerStatus(bool shouldUpdate, bool wasOsInSleepMode)
    {
        var stateMessage = $"Should Do SilentUpdate:{shouldUpdate}, " +
                           $"IsSilentAutoUpdateEnabled:{this._updateSettings.IsSilentAutoUpdateEnabled}, " +
                           $"IsNewUpdateAvailable:{this._updateStatesManager.IsUpdateAvailable}, " +
                           $"IdleElapsed:{this._idleTime.Elapsed}, " +
                           $"ShouldUpdateManually:{this._updateStatesManager.ShouldUpdateManually}" +
                           $"WasOsInSleepMode:{wasOsInSleepMode}" +
                           $"CurrentSyncState: {this._appDataContext.ClientStatus.CurrentSyncState}";
        this.Log().Info(stateMessage);
    }
}
