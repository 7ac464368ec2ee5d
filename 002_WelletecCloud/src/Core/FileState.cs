namespace Welletec.Cloud.Core
{
    /// <summary>
    /// Local state of a server item's content.
    /// </summary>
    public enum FileState
    {
        Dehydrated,
        HydrationRequested,
        Hydrated,
        Error
    }
}
