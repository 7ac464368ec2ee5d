/*
 * Runs the app's top-level state machine. The base class steps through states built by the
 * factory, and this class supplies the table that maps each trigger to a state. It also turns a
 * failure during a cancelled login into a normal exit. The table is chosen at run time: a method
 * name is built from the current customer name and invoked by reflection. Both shown customers
 * load the same common table.
 */
using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class AppStateManager : StateManagerAbstract<AppStates, AppTriggers, AppDataContext>, IEnableLogger
{
    /// <summary>
    /// Passes Initialized and a one-item array holding Exit to the base; Exit has no entry in the
    /// transition table below.
    /// </summary>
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
            // The exception is swallowed only when the login token has already been cancelled, and
            // Exit is returned instead; any other failure is rethrown by the bare throw with its
            // stack intact.
            var token = DataContext.LogInCancellationToken;
            this.Log().Info("Catch AppStateManager " + e);
            if (!token.IsCancellationRequested)
            {
                throw;
            }
            return AppTriggers.Exit;
        }
    }

    protected override void LoadTriggerStateMappings()
    {
        var customerName = Net.ClientInfo.Instance.CustomerName;
        var methodName = "Load" + customerName + "Transitions";

        // GetMethod with only a name finds public members only, so each Load<name>Transitions
        // method must stay public; an unmatched name returns null, and Invoke then throws a
        // NullReferenceException.
        GetType().GetMethod(methodName).Invoke(this, null);
    }

    public void LoadAlvofenTransitions()
    {
        LoadCommonCustomerTransitions();
    }

    public void LoadDalradexTransitions()
    {
        LoadCommonCustomerTransitions();
    }

    private void LoadCommonCustomerTransitions()
    {
        // Each trigger a state returns maps to the state it enters; several triggers can lead to
        // the same state, such as the two that restart sign-in in AuthenticationState.
        AddTransition(AppTriggers.Initialized, AppStates.Initialization);
        AddTransition(AppTriggers.InitializationDone, AppStates.Authentication);
        AddTransition(AppTriggers.START, AppStates.Authentication);
        AddTransition(AppTriggers.NewLogin, AppStates.Authentication);
        AddTransition(AppTriggers.NetworkConfigMigration, AppStates.NetworkConfigUpdate);
        AddTransition(AppTriggers.AuthenticationCompleted, AppStates.LoggedIn);
        AddTransition(AppTriggers.UPDATESYNC, AppStates.LoggedIn);
        AddTransition(AppTriggers.CONTINUE, AppStates.Running);
        AddTransition(AppTriggers.Sleep, AppStates.Running);
        AddTransition(AppTriggers.LogoutRequest, AppStates.LoggedOut);
        AddTransition(AppTriggers.NetworkConfigUnavailable, AppStates.LoggedOut);
        AddTransition(AppTriggers.LOGGEDOUT, AppStates.LoggedOut);
        AddTransition(AppTriggers.LOGIN, AppStates.LoggedOut);
        AddTransition(AppTriggers.ServiceUnavailable, AppStates.LoggedOut);
        AddTransition(AppTriggers.TERMINATE, AppStates.Shutdown);
        AddTransition(AppTriggers.UnexpectedErrorOccurred, AppStates.Shutdown);
        AddTransition(AppTriggers.ExitApp, AppStates.Shutdown);
        AddTransition(AppTriggers.AdConfigError, AppStates.Shutdown);
    }
}
