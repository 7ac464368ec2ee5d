namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Triggers returned by the app lifecycle states; each selects the next app state.
    /// </summary>
    public enum AppTriggers
    {
        AdConfigError,
        AuthenticationCompleted,
        CONTINUE,
        Exit,
        ExitApp,
        InitializationDone,
        Initialized,
        LoggedIn,
        LOGGEDOUT,
        LOGIN,
        LogInCancelled,
        LogInCompleted,
        LogInInitialized,
        LogoutRequest,
        NetworkConfigMigration,
        NetworkConfigUnavailable,
        NetworkSettingsUpdated,
        NewLogin,
        ServiceUnavailable,
        SessionExpired,
        Shutdown,
        Sleep,
        START,
        TERMINATE,
        UnexpectedErrorOccurred,
        UpdateNetworkSettings,
        UPDATESYNC,
        UserLogOut,

        /// <summary>Returned by the shutdown state; the same value as Exit, which ends the app state machine.</summary>
        Finalize = Exit
    }
}
