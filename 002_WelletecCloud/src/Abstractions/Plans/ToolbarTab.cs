namespace Welletec.Cloud.Abstractions.Plans
{
    /// <summary>
    /// Tabs of the tray toolbar.
    /// </summary>
    public enum ToolbarTab
    {
        Recent,
        Featured,
        Storage
    }
}
