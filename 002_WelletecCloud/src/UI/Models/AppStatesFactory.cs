/*
 * Registers the app's seven state types with the factory, each under the AppStates value that the
 * transition table sends triggers to. The registration method is chosen by reflection from the
 * customer name, and a flag makes the work run at most once per instance.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.States;

namespace Welletec.Cloud.UI.Models;

public class AppStatesFactory : StateFactoryAbstract<AppStates, AppTriggers, AppDataContext>
{
    private bool _initialized;

    public AppStatesFactory(AppDataContext context)
        : base(context)
    {
    }

    public override void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        // The flag is set before registering, so a call that fails partway is not retried by a
        // later Initialize.
        _initialized = true;
        var customerName = Net.ClientInfo.Instance.CustomerName;
        var methodName = "Register" + customerName + "TransientStates";

        // As with the transition loader, only public Register<name>TransientStates methods are
        // found, and an unknown customer name makes Invoke throw.
        GetType().GetMethod(methodName).Invoke(this, null);
    }

    public void RegisterAlvofenTransientStates()
    {
        RegisterCommonCustomerTransientStates();
    }

    /// <summary>
    /// Lists inline the same seven registrations as the common method.
    /// </summary>
    public void RegisterDalradexTransientStates()
    {
        RegisterTransientState<AppInitializationState>(AppStates.Initialization);
        RegisterTransientState<AuthenticationState>(AppStates.Authentication);
        RegisterTransientState<UpdateNetworkSettingsState>(AppStates.NetworkConfigUpdate);
        RegisterTransientState<LoggedInState>(AppStates.LoggedIn);
        RegisterTransientState<AppRunningState>(AppStates.Running);
        RegisterTransientState<LoggedOutState>(AppStates.LoggedOut);
        RegisterTransientState<AppShutdownState>(AppStates.Shutdown);
    }

    private void RegisterCommonCustomerTransientStates()
    {
        RegisterTransientState<AppInitializationState>(AppStates.Initialization);
        RegisterTransientState<AuthenticationState>(AppStates.Authentication);
        RegisterTransientState<UpdateNetworkSettingsState>(AppStates.NetworkConfigUpdate);
        RegisterTransientState<LoggedInState>(AppStates.LoggedIn);
        RegisterTransientState<AppRunningState>(AppStates.Running);
        RegisterTransientState<LoggedOutState>(AppStates.LoggedOut);
        RegisterTransientState<AppShutdownState>(AppStates.Shutdown);
    }
}
