namespace Welletec.Cloud.UI.Common.Interop
{
    /// <summary>
    /// Screen edge the taskbar is docked to (ABE_* values).
    /// </summary>
    public enum ScreenEdge
    {
        Left = 0,
        Top,
        Right,
        Bottom
    }
}
