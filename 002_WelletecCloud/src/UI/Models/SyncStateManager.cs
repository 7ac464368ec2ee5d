using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class SyncStateManager : StateManagerAbstract<SyncStates, SyncTriggers, SyncDataContext>
{
    public SyncStateManager(IStateFactory<SyncStates, SyncTriggers, SyncDataContext> stateFactory) :
        base(stateFactory, SyncTriggers.Initialize, new[] { SyncTriggers.ExitApplication, SyncTriggers.QuitApplication, SyncTriggers.Terminate,
            SyncTriggers.SelectiveSyncBusy, SyncTriggers.Sleep, SyncTriggers.AdConfigError, SyncTriggers.ServiceUnavailable, SyncTriggers.AccessDenied })
    {
    }

    public override async Task<SyncTriggers> Execute()
    {
        // Starts as Terminate so that a failure inside the base Execute leaves the app exiting
        // rather than continuing in an unknown state.
        SyncTriggers trigger = SyncTriggers.Terminate;
        try
        {
            trigger = await base.Execute();
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed; the caller only ever sees the Terminate
            // trigger.
            this.Log().Error(ex, "Exception occurred while switching the SyncState. Exiting Application.");
        }
        return trigger;
    }

    /// <summary>
    /// Each trigger maps to exactly one target state, but several triggers can share one: five
    /// different triggers all lead to LoggingOut.
    /// </summary>
    protected override void LoadTriggerStateMappings()
    {
        AddTransition(SyncTriggers.LoginRequired, SyncStates.NotLoggedIn);
        AddTransition(SyncTriggers.PlanChangeSetupRequired, SyncStates.OnBoarding);
        AddTransition(SyncTriggers.FatalError, SyncStates.FatalError);
        AddTransition(SyncTriggers.SetupRequired, SyncStates.Setup);
        AddTransition(SyncTriggers.RestoreRequired, SyncStates.Restoring);
        AddTransition(SyncTriggers.MigrationRequired, SyncStates.MigratingLocation);
        AddTransition(SyncTriggers.LoggedIn, SyncStates.LoggingIn);
        AddTransition(SyncTriggers.Build, SyncStates.Building);
        AddTransition(SyncTriggers.ActivateSync, SyncStates.Activating);
        // A missing Windows update is not a separate state; it goes to the same FatalError state
        // as a fatal error.
        AddTransition(SyncTriggers.WindowsUpdateIsRequired, SyncStates.FatalError);
        AddTransition(SyncTriggers.TransitionToActive, SyncStates.TransitioningToActive);
        AddTransition(SyncTriggers.Transitioned, SyncStates.Active);
        AddTransition(SyncTriggers.ExitApp, SyncStates.Exiting);
        AddTransition(SyncTriggers.Failed, SyncStates.Parked);
        AddTransition(SyncTriggers.Error, SyncStates.Error);
        AddTransition(SyncTriggers.ErrorTimeout, SyncStates.BlindError);
        AddTransition(SyncTriggers.LoggedOut, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.Quit, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.LoggedInFailed, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.SignedOut, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.DeviceNameReset, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.LoginTimeout, SyncStates.LoggingOut);
        AddTransition(SyncTriggers.Initialize, SyncStates.Initializing);
    }
}
