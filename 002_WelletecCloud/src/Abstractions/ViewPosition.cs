namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Where in the tray toolbar a notification is shown.
    /// </summary>
    public enum ViewPosition
    {
        Top,
        Bottom,
        Full
    }
}
