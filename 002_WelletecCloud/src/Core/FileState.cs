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
        Error,

        /// <summary>
        /// Listed from the server and projected as a placeholder; its content has not come down yet.
        /// </summary>
        Listed
    }
}
