namespace Welletec.Cloud.UI
{
    /// <summary>
    /// States of the app lifecycle machine: the state values the states publish, and the factory keys.
    /// </summary>
    public enum AppStates
    {
        Initialization,
        AppInitializationState,
        Authentication,
        AuthenticationState,
        NetworkConfigUpdate,
        UpdateNetworkSettingsState,
        LoggedIn,
        LoggedInState,
        Running,
        AppRunningState,
        LoggedOut,
        LoggedOutState,
        Shutdown,
        AppShutdown,
        Started,
        LoggingIn,
        NotLoggedIn,
        Setup,
        Ready,
        Finalizing,
        CheckOsMigrationPoints,
        Migrating,
        Locked,
        NoStorageLeft,
        NotInstalled,
        SyncDisabled,

        /// <summary>Misspelt name read by AppStatus; the same value as Authentication.</summary>
        Authenitication = Authentication
    }
}
