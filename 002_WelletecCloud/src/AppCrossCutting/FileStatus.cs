namespace Welletec.CrossCutting
{
    /// <summary>
    /// Sync status of a local path, shown as its icon overlay.
    /// </summary>
    public enum FileStatus
    {
        Unknown,
        Pending,
        Syncing,
        Synced,
        Error
    }
}
