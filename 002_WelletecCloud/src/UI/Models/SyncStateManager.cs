/*
 * Defines the sync state machine: which state each trigger leads to, and a top-level run that
 * turns any exception into Terminate. The constructor gives the generic base its state factory,
 * Initialize as the first trigger, and a list of eleven further triggers, none of which has a
 * transition in LoadTriggerStateMappings. Steps such as AddDeviceSetup return triggers that this
 * table resolves: RestoreRequired goes to Restore, Failed and WindowsUpdateIsRequired go to
 * Parked, and LogOut and Exit go to ShuttingDownState.
 */
using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class SyncStateManager : StateManagerAbstract<SyncStates, SyncTriggers, SyncDataContext>
{
    public SyncStateManager(IStateFactory<SyncStates, SyncTriggers, SyncDataContext> stateFactory) :
        base(stateFactory, SyncTriggers.Initialize, new[] { SyncTriggers.ShowLoginPage, SyncTriggers.ShowMainPage,
            SyncTriggers.ShowToolSettingsPage, SyncTriggers.QuitApplication, SyncTriggers.ExitApplication, SyncTriggers.Terminate,
            SyncTriggers.SelectiveSyncBusy, SyncTriggers.Sleep, SyncTriggers.AdConfigError, SyncTriggers.ServiceUnavailable, SyncTriggers.AccessDenied })
    {
    }

    /// <summary>
    /// Any exception from the base run is logged, and the method returns Terminate, the value set
    /// before the try.
    /// </summary>
    public override async Task<SyncTriggers> Execute()
    {
        SyncTriggers trigger = SyncTriggers.Terminate;
        try
        {
            trigger = await base.Execute();
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception occurred while switching the SyncState. Exiting Application.");
        }
        return trigger;
    }

    /// <summary>
    /// Each trigger maps to exactly one target state, but several triggers can share one: errors
    /// park, cancellations pause, and logout and exit shut the sync session down.
    /// </summary>
    protected override void LoadTriggerStateMappings()
    {
        // Start-up, re-initialization and plan changes all restart from Initialization.
        AddTransition(SyncTriggers.Initialize, SyncStates.Initialization);
        AddTransition(SyncTriggers.ReInitialize, SyncStates.Initialization);
        AddTransition(SyncTriggers.ReInitializeRequested, SyncStates.Initialization);
        AddTransition(SyncTriggers.UserSetup, SyncStates.Initialization);
        AddTransition(SyncTriggers.UserSelectedChangedPlan, SyncStates.Initialization);
        AddTransition(SyncTriggers.ConsumerCancelledPlan, SyncStates.Initialization);
        AddTransition(SyncTriggers.FileInitialization, SyncStates.RecoveringState);
        AddTransition(SyncTriggers.NoFeaturesPlan, SyncStates.DoNotSync);
        AddTransition(SyncTriggers.RestoreRequired, SyncStates.Restore);
        // AddDeviceSetupPage and both cancellation triggers lead to Sync_State, not to Paused.
        AddTransition(SyncTriggers.AddDeviceSetupPage, SyncStates.Sync_State);
        AddTransition(SyncTriggers.CancelPerpetualSync, SyncStates.Sync_State);
        AddTransition(SyncTriggers.CancelOneTimeTask, SyncStates.Sync_State);
        // Setup success, progress, idle timeouts, local changes and Next all return to
        // PreSync_State.
        AddTransition(SyncTriggers.VFSSetupSucceeded, SyncStates.PreSync_State);
        AddTransition(SyncTriggers.Progress, SyncStates.PreSync_State);
        AddTransition(SyncTriggers.IdleTimeout, SyncStates.PreSync_State);
        AddTransition(SyncTriggers.LocalChange, SyncStates.PreSync_State);
        AddTransition(SyncTriggers.Next, SyncStates.PreSync_State);
        AddTransition(SyncTriggers.Sync, SyncStates.Syncing);
        AddTransition(SyncTriggers.DownSync, SyncStates.Syncing);
        AddTransition(SyncTriggers.VersionIsUpToDate, SyncStates.Synced);
        AddTransition(SyncTriggers.DeviceTroubleshootCompleted, SyncStates.Synced);
        AddTransition(SyncTriggers.ReportSyncState, SyncStates.Synced);
        AddTransition(SyncTriggers.Idle, SyncStates.Idle);
        AddTransition(SyncTriggers.ScheduleIdleTimer, SyncStates.Idle);
        // ServerError pauses instead of parking, unlike the failure triggers below.
        AddTransition(SyncTriggers.AppPause, SyncStates.Paused);
        AddTransition(SyncTriggers.FullSyncRequested, SyncStates.Paused);
        AddTransition(SyncTriggers.StopSync, SyncStates.Paused);
        AddTransition(SyncTriggers.ConnectionChanged, SyncStates.Paused);
        AddTransition(SyncTriggers.ServerError, SyncStates.Paused);
        // Backtrack requests, their start and cancellation, and server updates share one state.
        AddTransition(SyncTriggers.BacktrackRequested, SyncStates.Backtracking_State);
        AddTransition(SyncTriggers.StartedBacktrack, SyncStates.Backtracking_State);
        AddTransition(SyncTriggers.CancelBacktrackSync, SyncStates.Backtracking_State);
        AddTransition(SyncTriggers.ServerUpdate, SyncStates.Backtracking_State);
        // Failures and network, trust and authorization errors all end in Parked.
        AddTransition(SyncTriggers.Failed, SyncStates.Parked);
        AddTransition(SyncTriggers.Error, SyncStates.Parked);
        AddTransition(SyncTriggers.CommunicationFailure, SyncStates.Parked);
        AddTransition(SyncTriggers.Unauthorized, SyncStates.Parked);
        AddTransition(SyncTriggers.UntrustedNetwork, SyncStates.Parked);
        AddTransition(SyncTriggers.NetworkFailure, SyncStates.Parked);
        AddTransition(SyncTriggers.VFSSetupFailed, SyncStates.Parked);
        AddTransition(SyncTriggers.SyncFailed, SyncStates.Parked);
        AddTransition(SyncTriggers.AccountApiFailed, SyncStates.Parked);
        // A missing Windows update is parked like a failure; the parked state names the trust
        // failure to the user.
        AddTransition(SyncTriggers.WindowsUpdateIsRequired, SyncStates.Parked);
        // An expired pin goes to RestoreSecureSync rather than to Parked.
        AddTransition(SyncTriggers.PinExpired, SyncStates.RestoreSecureSync);
        AddTransition(SyncTriggers.NotFound, SyncStates.DeviceTroubleshoot);
        AddTransition(SyncTriggers.ConfigFetch, SyncStates.ConfigurationUpdate);
        // Sign-out, exit, upgrade, provider change, leaving tool settings and authentication
        // changes all shut the session down.
        AddTransition(SyncTriggers.LogOut, SyncStates.ShuttingDownState);
        AddTransition(SyncTriggers.Exit, SyncStates.ShuttingDownState);
        AddTransition(SyncTriggers.UpgradeTrigger, SyncStates.ShuttingDownState);
        AddTransition(SyncTriggers.ChangeProvider, SyncStates.ShuttingDownState);
        AddTransition(SyncTriggers.ExitToolSettings, SyncStates.ShuttingDownState);
        AddTransition(SyncTriggers.AuthenticationChanges, SyncStates.ShuttingDownState);
    }
}
