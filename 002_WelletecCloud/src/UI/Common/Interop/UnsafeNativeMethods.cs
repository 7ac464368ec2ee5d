/*
 * Wraps user32, shell32 and kernel32 calls behind managed methods that fill in struct sizes and
 * turn failure returns into exceptions or null. Window and tray-icon rectangles come back as WPF
 * Rects, relying on NativeMethods.RECT converting implicitly to Rect. The notify-icon lookup reads
 * private fields of the Windows Forms NotifyIcon by reflection to get its id and window handle.
 * The hook methods pass straight through to SetWindowsHookEx, UnhookWindowsHookEx and
 * CallNextHookEx.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using Point = System.Windows.Point;

namespace Welletec.Cloud.UI.Common.Interop
{
    [SuppressUnmanagedCodeSecurity]
    internal static class UnsafeNativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowRect", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternalGetWindowRect(
            IntPtr hWnd,
            [In, Out] ref NativeMethods.RECT rect);

        public static Rect GetWindowRect(IntPtr hWnd)
        {
            var rect = new NativeMethods.RECT();
            // A false return throws Win32Exception, which picks up the last error because
            // SetLastError is set on the import.
            if (!InternalGetWindowRect(hWnd, ref rect))
            {
                throw new Win32Exception();
            }
            return rect;
        }

        [DllImport("shell32.dll", EntryPoint = "SHAppBarMessage", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr InternalSHAppBarMessage(NativeMethods.AppbarMessage message, ref NativeMethods.APPBARDATA data);

        public static NativeMethods.APPBARDATA SHAppBarMessage(NativeMethods.AppbarMessage message)
        {
            var data = new NativeMethods.APPBARDATA
            {
                hWnd = IntPtr.Zero
            };
            // cbSize must hold the marshalled size of the struct before the call.
            data.cbSize = Marshal.SizeOf(data);

            // A zero return counts as failure only if the last Win32 error is nonzero; otherwise
            // the data is returned as filled.
            if (InternalSHAppBarMessage(message, ref data) == IntPtr.Zero)
            {
                Win32.ThrowIfWin32Error();
            }

            return data;
        }

        [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconGetRect", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int InternalShell_NotifyIconGetRect(
            ref NativeMethods.NOTIFYICONIDENTIFIER identifier,
            out NativeMethods.RECT iconRect);

        public static Rect? GetNotifyIconRect(System.Windows.Forms.NotifyIcon icon)
        {
            bool inFlyout;
            return GetNotifyIconRect(icon, out inFlyout);
        }

        public static Rect? GetNotifyIconRect(System.Windows.Forms.NotifyIcon icon, out bool inFlyOut)
        {
            inFlyOut = false;

            // These fields are private to NotifyIcon. If they are not found under these names, the
            // method returns null instead of throwing.
            System.Reflection.FieldInfo idFieldInfo = icon.GetType().GetField("_id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            System.Reflection.FieldInfo windowFieldInfo = icon.GetType().GetField("_window", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (idFieldInfo == null || windowFieldInfo == null)
            {
                return null;
            }

            object notifyId = idFieldInfo.GetValue(icon);
            System.Windows.Forms.NativeWindow window = (System.Windows.Forms.NativeWindow)windowFieldInfo.GetValue(icon);

            // Without a window or handle, there is no icon to locate, so null is returned.
            if (window == null || window.Handle == IntPtr.Zero)
            {
                return null;
            }

            var identifier = new NativeMethods.NOTIFYICONIDENTIFIER
            {
                hWnd = window.Handle,
                uID = (uint)notifyId,
            };

            identifier.cbSize = (uint)Marshal.SizeOf(identifier);

            NativeMethods.RECT rect;

            int result = InternalShell_NotifyIconGetRect(ref identifier, out rect);
            // A result of 0 or 1 means the rectangle was found, and 1 also sets inFlyOut. Any
            // other value gives null.
            bool isSuccess = result == 0 || result == 1;
            inFlyOut = result == 1;

            return isSuccess ? rect : (Rect?)null;
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx", SetLastError = true)]
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr InternalSetWindowsHookEx(int idHook,
            NativeMethods.HookProc lpFn, IntPtr hMod, int dwThreadId);

        /// <summary>
        /// The delegate passed as lpFn must stay referenced by the caller for as long as the hook
        /// is installed, since native code holds only a pointer to it.
        /// </summary>
        internal static IntPtr SetWindowsHookEx(int idHook, NativeMethods.HookProc lpFn, IntPtr hMod, int dwThreadId)
        {
            return InternalSetWindowsHookEx(idHook, lpFn, hMod, dwThreadId);
        }

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr InternalGetModuleHandle(string moduleName);

        public static IntPtr GetModuleHandle(string moduleName)
        {
            return InternalGetModuleHandle(moduleName);
        }

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool InternalUnhookWindowsHookEx(HandleRef hhk);

        internal static bool UnhookWindowsHookEx(HandleRef refHandleHook)
        {
            return InternalUnhookWindowsHookEx(refHandleHook);
        }

        /// <summary>
        /// Imported directly without a wrapper, unlike the other calls in this class.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CallNextHookEx(HandleRef hhook, int code, IntPtr wparam, IntPtr lparam);
    }
}
