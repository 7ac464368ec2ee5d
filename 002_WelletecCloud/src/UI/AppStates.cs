namespace Welletec.Cloud.UI
{
    /// <summary>
    /// States of the app lifecycle machine: the state values the states publish, and the factory keys.
    /// </summary>
    public enum AppStates
    {
        Initialization,
        Authentication,
        NetworkConfigUpdate,
        LoggedIn,
        Running,
        LoggedOut,
        Shutdown,
        NotLoggedIn,
        CheckOsMigrationPoints,
        Migrating,
        Locked,
        NoStorageLeft,
        NotInstalled,
        SyncDisabled
    }
}
