namespace Welletec.Cloud.SharedModel
{
    /// <summary>
    /// State of this device's backup in the account.
    /// </summary>
    public enum DeviceStatus
    {
        Unknown,
        New,
        Restore,
        Completed,
        Normal,
        Healthy,
        Degraded,
        Offline
    }
}
