namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Icons the tray icon shows.
    /// </summary>
    public enum SystrayIcons
    {
        Default,
        NormalClone,
        Uploading,
        Downloading,
        Warning,
        Error
    }
}
