/*
 * Keeps the tray-opened toolbar window placed beside the notification icon and closes it when a
 * click lands elsewhere. On load, and after each render size change, AlignToolbar reads the
 * taskbar edge, icon center and working area. It computes a device-pixel position and converts
 * that back to WPF units. Loading also subscribes to a global mouse hook: a mouse-down outside the
 * toolbar, its header context menu, an active child window and the icon closes the child window
 * and then the toolbar, unless an alert window is active. Closing removes that subscription.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

using ReactiveUI;

using Welletec.Cloud.UI.Common;
using Welletec.Cloud.UI.Common.Interop;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;

using Splat;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    public partial class ToolbarView : Window, IViewFor<ToolbarViewModel>, IEnableLogger, IStayOnTop, IPushOthersOnTop, IRevealHiddenWindows
    {
        private readonly NotifyIcon _notifyIcon;
        /// <summary>
        /// Replaced by the constructor argument when one is given.
        /// </summary>
        private readonly MouseHook _mouseHook = new MouseHook();

        /// <summary>
        /// Last icon snapshot taken by AlignToolbar. ClickedInsideClientArea reads its bounds, and
        /// it stays null until alignment has run.
        /// </summary>
        private NotifyIconInfo _notifyIconInfo;

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ToolbarViewModel), typeof(ToolbarView),
                new PropertyMetadata(default(ToolbarViewModel)));

        public ToolbarView()
        {
            InitializeComponent();
        }

        public ToolbarView(NotifyIcon notifyIcon, MouseHook mouseHook)
        {
            _notifyIcon = notifyIcon;
            _mouseHook = mouseHook;
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            // Unlike the sibling views, this view takes its view model from DataContext on every
            // activation. A DataContext of another non-null type throws InvalidCastException.
            ViewModel = (ToolbarViewModel) DataContext;
            base.OnActivated(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Pairs with the subscription in OnToolbarViewLoaded, so later clicks no longer reach
            // this closed window.
            _mouseHook.MouseDownEvent -= OnMouseDownEvent;
            base.OnClosed(e);
        }

        // using window.loaded instead of activated because in toolbar activated is called multiple times
        private void OnToolbarViewLoaded(object sender, RoutedEventArgs e)
        {
            AlignToolbar();
            this._mouseHook.MouseDownEvent += OnMouseDownEvent;
        }

        // using OnRenderSizeChanged instead of OnContentChanged because in toolbar OnContentChanged is called multiple times
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Queued on the dispatcher rather than run inline, so alignment happens after the
            // size-change notification returns.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(AlignToolbar));
        }

        private void AlignToolbar()
        {
            CloseContextMenuIfAlreadyOpen();

            TaskbarInfo taskbarInfo = null;
            NotifyIconInfo iconInfo = null;

            var windowRect = Rect.Empty;
            var source = PresentationSource.FromVisual(this) as HwndSource;

            if (source == null || source.IsDisposed)
            {
                return;
            }

            if(source.Handle == IntPtr.Zero)
            {
                return;
            }

            // A failure here is logged with the partial state attached. The taskbar info, and the
            // icon info if it was not created, then stay null, and the guard below returns without
            // moving the window.
            try
            {
                windowRect = UnsafeNativeMethods.GetWindowRect(source.Handle);
                _notifyIconInfo = NotifyIconInfo.CreateFrom(_notifyIcon);
                iconInfo = _notifyIconInfo;
                taskbarInfo = TaskbarInfo.Create();
            }
            catch (Exception ex)
            {
                ex.Data.Add("source", $"{source}");
                ex.Data.Add("iconInfo", $"{iconInfo}");
                ex.Data.Add("taskBarInfo", $"{taskbarInfo}");
                ex.Data.Add("systrayMenuRect", $"{windowRect}");

                this.Log().Error(ex, "Error on AlignSystrayCompactMenu");
            }

            if (source.IsDisposed || source.CompositionTarget == null || taskbarInfo == null || iconInfo == null || !iconInfo.HoldsValidData)
            {
                return;
            }

            // M11 and M22 are the DPI scale factors. Positions below are computed in device
            // pixels, like windowRect, and divided by these at the end to get WPF units.
            var x = source.CompositionTarget.TransformToDevice.M11;
            var y = source.CompositionTarget.TransformToDevice.M22;
            double top;
            double left;

            // The window sits 8 pixels off the taskbar on the desktop side, centered on the icon
            // along the taskbar. Example: bottom taskbar with its top at 1040, a 400x300 window
            // and icon center X 1800 give top = 1040 - 300 - 8 = 732 and left = 1800 - 200 = 1600.
            switch (taskbarInfo.ScreenEdge)
            {
                case ScreenEdge.Left:
                    top = iconInfo.Center.Y - windowRect.Height * 0.5;
                    left = taskbarInfo.Bounds.Right + 8;
                    break;
                case ScreenEdge.Top:
                    top = taskbarInfo.Bounds.Bottom + 8;
                    left = iconInfo.Center.X - windowRect.Width * 0.5;
                    break;
                case ScreenEdge.Right:
                    top = iconInfo.Center.Y - windowRect.Height * 0.5;
                    left = taskbarInfo.Bounds.Left - windowRect.Width - 8;
                    break;
                case ScreenEdge.Bottom:
                    top = taskbarInfo.Bounds.Top - windowRect.Height - 8;
                    left = iconInfo.Center.X - windowRect.Width * 0.5;
                    break;
                default:
                    // The current position is scaled to device pixels so the final division leaves
                    // it unchanged.
                    left = Left * x;
                    top = Top * y;
                    break;
            }

            var workingArea = taskbarInfo.ScreenWorkingArea;

            // Continuing the example with a working area right edge of 1920: 1600 + 400 + 8 = 2008
            // exceeds it, so left becomes 1920 - 400 - 8 = 1512. At scale 1.5, the final Left is
            // 1008.
            if (left + windowRect.Width + 8 > workingArea.Right)
            {
                left = workingArea.Right - windowRect.Width -8;
            }
            else if (left < workingArea.Left)
            {
                left = workingArea.Left + 8;
            }

            // Only the bottom edge is clamped vertically; a top above the working area is kept as
            // computed.
            if (top + windowRect.Height + 8 > workingArea.Bottom)
            {
                top = workingArea.Bottom - windowRect.Height - 8;
            }

            Top = top / y;
            Left = left / x;
        }

        public ToolbarViewModel ViewModel
        {
            get => (ToolbarViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ToolbarViewModel) value;
        }

        private void OnMouseDownEvent(object sender, MouseMessageEventArgs e)
        {
            // The close is queued on this window's dispatcher, and the child window is closed
            // before the toolbar itself.
            if (!ClickedInsideClientArea() && !IsAlertShown())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseChildPopovers();
                    this.Close();
                }));
            }
        }

        private bool IsAlertShown()
        {
            // True when any open window's DataContext is an active ReactiveViewModel implementing
            // ICannotCloseChildViewModel. Without Application.Current the comparison yields false.
            return Application.Current?.Windows?.OfType<Window>().FirstOrDefault(w =>
                    {
                        if (w.DataContext is ReactiveViewModel rvm)
                        {
                            return rvm.IsActive && rvm is ICannotCloseChildViewModel;
                        }

                        return false;
                    }) != null;
        }

        private bool ClickedInsideClientArea()
        {
            NativeMethods.POINT point = new NativeMethods.POINT();
            // GetCursorPos and WindowFromPoint both use screen coordinates. The window handle
            // under the cursor is compared with the native handles of the toolbar, the header
            // context menu and the active child window.
            NativeMethods.GetCursorPos(ref point);

            var windowFromPoint = NativeMethods.WindowFromPoint(point);
            // Null until AlignToolbar has stored an icon snapshot; the == true test below treats
            // that as outside.
            var taskBarBoundsContainCursor = _notifyIconInfo?.Bounds.Contains(point.x, point.y);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            var rightClickContextMenuSource = FindMenu();
            var childPopsSource = FindChildPops();

            return 
                (source != null && windowFromPoint == source.Handle) ||
                (taskBarBoundsContainCursor == true) ||
                (rightClickContextMenuSource != null && windowFromPoint == rightClickContextMenuSource.Handle) ||
                (childPopsSource != null && windowFromPoint == childPopsSource.Handle)
                ? true
                : false;
        }

        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
        }

        private HwndSource FindMenu()
        {
            HeaderView header = null;

            try
            {
                // Content that is not a HeaderView throws here and is treated as having no menu.
                header = (HeaderView) this.Header.Content;
            }
            catch
            {
                // noop
            }

            if (header == null)
            {
                return null;
            }
            return (PresentationSource.FromVisual(header.contextMenu) as HwndSource);
        }

        private HwndSource FindChildPops()
        {
            Window window = this.GetToolbarChildWindow();
            if (window == null)
            {
                return null;
            }
            return (PresentationSource.FromVisual(window) as HwndSource);
        }

        private void CloseChildPopovers()
        {
            /* Making sure there is no other popup windows when ToolbarView is closed
               so it wont effect our toolbar on reopening from systray */
            var window = this.GetToolbarChildWindow();
            if (window != null)
            {
                window.Close();
            }
        }

        private Window GetToolbarChildWindow()
        {
            // Returns only the first active window whose view model implements
            // IToolbarChildViewModel, so CloseChildPopovers closes at most one window per call.
            return Application.Current?.Windows?.OfType<Window>().FirstOrDefault(w =>
            {
                if (w.DataContext is ReactiveViewModel rvm)
                {
                    return rvm.IsActive && rvm is IToolbarChildViewModel;
                }
                return false;
            });
        }

        private void CloseContextMenuIfAlreadyOpen()
        {
            // The as cast leaves headerView null for a missing header or content of another type,
            // so nothing throws here.
            var headerView = this.Header?.Content as HeaderView;
            if (headerView == null)
            {
                return;
            }

            if (headerView.contextMenu.IsOpen)
            {
                headerView.contextMenu.IsOpen = false;
            }
        }
    }
}
