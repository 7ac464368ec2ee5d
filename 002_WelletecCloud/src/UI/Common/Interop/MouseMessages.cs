namespace Welletec.Cloud.UI.Common.Interop
{
    /// <summary>
    /// Mouse window messages passed to a low-level mouse hook.
    /// </summary>
    public enum MouseMessages
    {
        LButtonDown = 0x0201,
        RButtonDown = 0x0204
    }
}
