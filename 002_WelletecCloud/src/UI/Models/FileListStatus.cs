namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Status shown for an entry of the recent file list.
    /// </summary>
    public enum FileListStatus
    {
        None,
        Syncing,
        InitialSyncing,
        Synced,
        Paused,
        Failed,
        Cloud
    }
}
