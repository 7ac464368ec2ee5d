using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A string copied to CoTaskMem memory, freed on dispose.
    /// </summary>
    public class SafeCoTaskMemString : SafeHandle
    {
        public SafeCoTaskMemString(string value, CharSet charSet) : base(IntPtr.Zero, true)
        {
            SetHandle(charSet == CharSet.Ansi ? Marshal.StringToCoTaskMemAnsi(value) : Marshal.StringToCoTaskMemUni(value));
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }
}
