namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Status codes reported back to the Cloud Files engine.
    /// </summary>
    public enum CloudError : uint
    {
        STATUS_UNSUCCESSFUL = 0xC0000001
    }
}
