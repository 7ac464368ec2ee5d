namespace Welletec.Cloud.UI.Common.Interop
{
    /// <summary>
    /// Hook identifiers for SetWindowsHookEx.
    /// </summary>
    public static class HookType
    {
        public const int WH_MOUSE_LL = 14;
    }
}
