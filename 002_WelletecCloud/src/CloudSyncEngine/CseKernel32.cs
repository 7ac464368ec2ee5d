using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// kernel32.dll declarations.
    /// </summary>
    public static class CseKernel32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW", ExactSpelling = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}
