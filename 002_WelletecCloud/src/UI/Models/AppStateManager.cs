using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models;

/// <summary>
/// Runs the app state machine, starting on Initialized and ending on Exit.
/// </summary>
public class AppStateManager : StateManagerAbstract<AppStates, AppTriggers, AppDataContext>, IEnableLogger
{
    public AppStateManager(IStateFactory<AppStates, AppTriggers, AppDataContext> stateFactory) :
        base(stateFactory, AppTriggers.Initialized, new[] { AppTriggers.Exit })
    {
    }

    public override async Task<AppTriggers> Execute()
    {
        try
        {
            return await base.Execute().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            var token = DataContext.LogInCancellationToken;
            this.Log().Info("Catch AppStateManager " + e);
            // Errors are treated as normal exit only after logout or shutdown cancelled the login
            // token. Otherwise they are rethrown.
            if (!token.IsCancellationRequested)
            {
                throw;
            }
            return AppTriggers.Exit;
        }
    }

    protected override void LoadTriggerStateMappings()
    {
        // As with state registration, each customer needs a public Load<Name>Transitions method
        // here, or the lookup returns null and the call throws.
        var customerName = Net.ClientInfo.Instance.CustomerName;
        var methodName = "Load" + customerName + "Transitions";

        GetType().GetMethod(methodName).Invoke(this, null);
    }

    public void LoadAlvofenTransitions()
    {
        LoadCommonCustomerTransitions();
    }

    public void LoadDalradexTransitions()
    {
        // Each trigger maps to the state it enters. Several triggers can lead to the same state,
        // such as the three that lead to AuthenticationState.
        AddTransition(AppTriggers.Initialized, AppStates.AppInitializationState);
        AddTransition(AppTriggers.UpdateNetworkSettings, AppStates.UpdateNetworkSettingsState);
        AddTransition(AppTriggers.NetworkSettingsUpdated, AppStates.UpdateNetworkSettingsState);
        AddTransition(AppTriggers.LogInInitialized, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LoggedIn, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LogInCancelled, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LogInCompleted, AppStates.LoggedInState);
        AddTransition(AppTriggers.UserLogOut, AppStates.AppRunningState);
        AddTransition(AppTriggers.SessionExpired, AppStates.LoggedOutState);
        AddTransition(AppTriggers.Shutdown, AppStates.AppShutdown);
    }

    private void LoadCommonCustomerTransitions()
    {
        AddTransition(AppTriggers.Initialized, AppStates.AppInitializationState);
        AddTransition(AppTriggers.UpdateNetworkSettings, AppStates.UpdateNetworkSettingsState);
        AddTransition(AppTriggers.NetworkSettingsUpdated, AppStates.UpdateNetworkSettingsState);
        AddTransition(AppTriggers.LogInInitialized, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LoggedIn, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LogInCancelled, AppStates.AuthenticationState);
        AddTransition(AppTriggers.LogInCompleted, AppStates.LoggedInState);
        AddTransition(AppTriggers.UserLogOut, AppStates.AppRunningState);
        AddTransition(AppTriggers.SessionExpired, AppStates.LoggedOutState);
        AddTransition(AppTriggers.Shutdown, AppStates.AppShutdown);
    }
}
