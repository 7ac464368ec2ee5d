/*
 * Turns the calling thread's last Win32 error into a Win32Exception, and does nothing when the
 * code is ERROR_SUCCESS.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Cloud.UI.Common.Interop
{
    public class Win32
    {
        internal const int ERROR_SUCCESS = 0x0;
        internal const int FILE_NOT_FOUND = 0x2;

        public static void ThrowIfWin32Error()
        {
            // http://msdn.microsoft.com/en-us/library/ms681381.aspx
            var win32ErrorCode = Marshal.GetLastWin32Error();
            // Only meaningful right after a P/Invoke declared with SetLastError.
            if (win32ErrorCode != ERROR_SUCCESS)
            {
                throw new Win32Exception(win32ErrorCode);
            }
        }
    }
}
