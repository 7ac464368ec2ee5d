namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Error codes of the storage workflow service.
    /// </summary>
    public enum SyncErrorCodes
    {
        InvalidAction = 2101
    }
}
