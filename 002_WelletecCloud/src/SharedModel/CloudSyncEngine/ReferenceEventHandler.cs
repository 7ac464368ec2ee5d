namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
    /// <summary>
    /// Raised when a tracked reference is created, destroyed, locked or unlocked.
    /// </summary>
    public delegate void ReferenceEventHandler();
}
