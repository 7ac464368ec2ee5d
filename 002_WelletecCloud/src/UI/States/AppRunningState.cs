/*
 * Runs the sync state manager to completion and maps its exit trigger to the next application
 * trigger. Initialize is awaited before Execute.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.States;

public class AppRunningState : StateAbstract<AppStates, AppTriggers, AppDataContext>
{
    private readonly SyncStateManager _stateManager;

    public AppRunningState(SyncStateManager stateManager) : base(AppStates.Running)
    {
        _stateManager = stateManager;
    }

    public override async Task<AppTriggers> Execute()
    {
        await _stateManager.Initialize().ConfigureAwait(false);
        var exitTrigger = await _stateManager.Execute().ConfigureAwait(false);
        return SyncExitToAppTrigger(exitTrigger);
    }

    /// <summary>
    /// AccessDenied, QuitApplication and ExitApplication all end the app, and SelectiveSyncBusy
    /// leads to a new login. Any trigger not listed is logged as an error and also exits the app.
    /// </summary>
    private AppTriggers SyncExitToAppTrigger(SyncTriggers syncExitTrigger)
    {
        return syncExitTrigger switch
        {
            SyncTriggers.SelectiveSyncBusy => AppTriggers.NewLogin,
            SyncTriggers.Sleep => AppTriggers.Sleep,
            SyncTriggers.AdConfigError => AppTriggers.AdConfigError,
            SyncTriggers.ServiceUnavailable => AppTriggers.ServiceUnavailable,
            SyncTriggers.AccessDenied => AppTriggers.ExitApp,
            SyncTriggers.ShowLoginPage => AppTriggers.LOGIN,
            SyncTriggers.ShowMainPage => AppTriggers.START,
            SyncTriggers.QuitApplication or SyncTriggers.ExitApplication => AppTriggers.ExitApp,
            _ => ExitApp(syncExitTrigger)
        };
    }

    private AppTriggers ExitApp(SyncTriggers syncExitTrigger)
    {
        this.Log().Error($@"InvalidOperation. Unable to process {syncExitTrigger} in {GetType().Name}. Exiting App.");
        return AppTriggers.ExitApp;
    }
}
