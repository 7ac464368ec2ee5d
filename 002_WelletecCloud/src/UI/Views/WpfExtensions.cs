/*
 * Lets a WPF visual be passed where Windows Forms APIs expect an IWin32Window owner, by wrapping
 * the native handle of the visual's HwndSource.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace Welletec.Cloud.UI.Views
{
    public static class WpfExtensions
    {
        public static WinForms.IWin32Window GetIWin32Window(this Visual visual)
        {
            // If the visual has no presentation source, this is null and reading Handle throws; a
            // source that is not an HwndSource throws InvalidCastException on the cast.
            var source = (HwndSource)PresentationSource.FromVisual(visual);
            return new OldWindow(source.Handle);
        }

        /// <summary>
        /// A minimal wrapper that exposes the stored handle only through the explicit IWin32Window
        /// implementation.
        /// </summary>
        private class OldWindow : WinForms.IWin32Window
        {
            private readonly IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            IntPtr WinForms.IWin32Window.Handle
            {
                get { return _handle; }
            }
        }
    }
}
