using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using Splat;

namespace Welletec.Cloud.UI.Common.Interop
{
    public class MouseMessageEventArgs : EventArgs
    {
        public Point Position { get; private set; }
        public MouseMessages MessageType { get; private set; }

        public MouseMessageEventArgs(Point position, MouseMessages msg)
        {
            Position = position;
            MessageType = msg;
        }
    }

    /// <summary>
    /// Manage mouse hook. Capable of global mouse hook.
    /// </summary>
    /// <remarks>
    /// Reference: Introduction to Hooks: http://msdn.microsoft.com/en-us/library/ms644959.aspx
    /// Reference: Hook Functions: http://msdn.microsoft.com/en-us/library/ms644960.aspx
    /// </remarks>
    public class MouseHook : IEnableLogger, IDisposable
    {
        public event EventHandler<MouseMessageEventArgs> MouseDownEvent;

        public MouseHook()
        {
            // The delegate is kept in a field so the garbage collector cannot collect it while
            // native code still holds the hook pointer.
            _msProc = MouseProc;
        }

        /// <summary>
        /// Calling this more than once does nothing while a hook is installed. If the module handle
        /// cannot be found, the hook is silently left uninstalled.
        /// </summary>
        public void Install()
        {
            if (_hookId != IntPtr.Zero)
            {
                return;
            }

            using (ProcessModule curModule = Process.GetCurrentProcess().MainModule)
            {
                if (curModule == null)
                {
                    return;
                }

                IntPtr moduleHandle = UnsafeNativeMethods.GetModuleHandle(curModule.ModuleName);
                if (moduleHandle == IntPtr.Zero)
                {
                    return;
                }
                // WH_MOUSE_LL with thread id 0 watches mouse input for the whole desktop. The
                // callback runs on the installing thread, so that thread must pump messages.
                _hookId = UnsafeNativeMethods.SetWindowsHookEx(HookType.WH_MOUSE_LL, _msProc,
                    moduleHandle, 0);
            }
        }

        public void Uninstall()
        {
            if (_hookId == IntPtr.Zero)
            {
                return;
            }

            UnsafeNativeMethods.UnhookWindowsHookEx(new HandleRef(null, _hookId));
            _hookId = IntPtr.Zero;
        }

        /// <summary>
        /// Only left and right button-down messages raise MouseDownEvent. Each handler is called
        /// separately so one failing handler does not stop the rest or the hook chain.
        /// </summary>
        private IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var msg = (MouseMessages)wParam;
                if (msg == MouseMessages.LButtonDown || msg == MouseMessages.RButtonDown)
                {
                    try
                    {
                        var hookStruct = Marshal.PtrToStructure<MouseHookStruct>(lParam);
                        var handlers = MouseDownEvent?.GetInvocationList();
                        if (handlers != null)
                        {
                            foreach (var process in handlers)
                            {
                                try
                                {
                                    process.DynamicInvoke(this, new MouseMessageEventArgs(hookStruct.pt, msg));
                                }
                                catch (Exception ex)
                                {
                                    this.Log().Error(ex, $"Exception occurred in MouseHook while sending MouseDown event ");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, $"Exception occurred in MouseHook while sending MouseDown event ");
                    }
                }
            }

            // Negative codes must be passed on untouched, and every message is always handed to
            // the next hook so other applications keep receiving input.
            return UnsafeNativeMethods.CallNextHookEx(new HandleRef(null, IntPtr.Zero), nCode, wParam, lParam);
        }

        #region IDisposable Members
        private void ReleaseUnmanagedResources()
        {
            Uninstall();
        }

        public void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer unhooks a hook that was never disposed. It runs on the finalizer thread,
        /// not on the thread that installed the hook.
        /// </summary>
        ~MouseHook()
        {
            ReleaseUnmanagedResources();
        }
        #endregion

        #region Private Fields

        private readonly NativeMethods.HookProc _msProc;
        private IntPtr _hookId = IntPtr.Zero;

        #endregion
    }
}
