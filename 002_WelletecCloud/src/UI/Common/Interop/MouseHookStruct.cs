using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.UI.Common.Interop
{
    /// <summary>
    /// MSLLHOOKSTRUCT: what a low-level mouse hook receives with each message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MouseHookStruct
    {
        public NativeMethods.POINT pt;
        public uint mouseData;
        public uint flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
}
