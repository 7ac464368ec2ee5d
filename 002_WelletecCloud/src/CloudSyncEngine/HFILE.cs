using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A raw file handle as the Cloud Files functions take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HFILE
    {
        private IntPtr _handle;

        public HFILE(IntPtr handle)
        {
            _handle = handle;
        }

        public static implicit operator HFILE(IntPtr handle) => new HFILE(handle);

        public static explicit operator HFILE(SafeFileHandle handle) => new HFILE(handle.DangerousGetHandle());

        public static implicit operator IntPtr(HFILE handle) => handle._handle;
    }
}
