using System.Windows;
using Caliburn.Micro;

namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// Patched WindowManager to only activate new windows that are not visible or inactive
    /// </summary>
    public class WindowManagerExtended : WindowManager
    {
        /// <summary>
        /// Activate is called only when the window is hidden or inactive. This avoids reactivating
        /// a window that already has focus.
        /// </summary>
        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = base.EnsureWindow(model, view, isDialog);

            if (!window.IsVisible || !window.IsActive)
            {
                window.Activate();
            }

            if (window is IStayOnTop)
            {
                window.Topmost = true;
            }

            if (window is IPushOthersOnTop)
            {
                PushOthersOnTop(window);
            }

            if (window is IRevealHiddenWindows)
            {
                RevealHiddenWindows(window);
            }

            return window;
        }

        /// <summary>
        /// Setting Topmost to true and then back to its old value raises each other window above
        /// the normal z-order band without changing its setting.
        /// </summary>
        private static void PushOthersOnTop(Window pushingWindow)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window == pushingWindow)
                {
                    continue;
                }

                var topmost = window.Topmost;
                window.Topmost = true;
                window.Topmost = topmost;
            }
        }

        /// <summary>
        /// Every other window that implements ICanHide is unhidden, whatever state it had before.
        /// </summary>
        private static void RevealHiddenWindows(Window pushingWindow)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window == pushingWindow)
                {
                    continue;
                }

                if (window is ICanHide canHideWindow)
                {
                    canHideWindow.SetHidden(false);
                }
            }
        }
    }
}
