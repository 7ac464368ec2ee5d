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
        LOGGEDOUT,
        LOGIN,
        LogoutRequest,
        NetworkConfigMigration,
        NetworkConfigUnavailable,
        NewLogin,
        ServiceUnavailable,
        Sleep,
        START,
        TERMINATE,
        UnexpectedErrorOccurred,
        UPDATESYNC,

        /// <summary>Returned by the shutdown state; the same value as Exit, which ends the app state machine.</summary>
        Finalize = Exit
    }
}
