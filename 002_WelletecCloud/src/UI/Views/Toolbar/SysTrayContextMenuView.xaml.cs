/*
 * Hosts the system-tray context menu in its own WPF window, places that window beside the tray
 * icon on whichever screen edge the taskbar occupies, and closes it when a mouse press lands
 * outside the menu. The constructor takes the tray icon and a mouse hook. Loading aligns the
 * window and subscribes to the hook, and closing unsubscribes. Activation copies the view model
 * from DataContext and opens the menu with its command list. Alignment works in device pixels and
 * converts back to WPF units through the window's DPI transform.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ReactiveUI;
using Splat;
using Welletec.Cloud.UI.Common;
using Welletec.Cloud.UI.Common.Interop;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using static Welletec.Cloud.UI.Common.Interop.UnsafeNativeMethods;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    public partial class SysTrayContextMenuView : Window, IViewFor<SysTrayContextMenuViewModel>, IStayOnTop, IPushOthersOnTop, IEnableLogger
    {
        /// <summary>
        /// The two-argument constructor replaces this instance with its argument; only the
        /// parameterless constructor keeps it.
        /// </summary>
        private readonly MouseHook _mouseHook = new MouseHook();
        private readonly NotifyIcon _systrayCompactIcon;
        /// <summary>
        /// Resolved from the window's resources in the constructor; it stays null under the
        /// parameterless constructor, which OnActivated checks for.
        /// </summary>
        private ContextMenu _contextMenu;

        /// <summary>
        /// Skips InitializeComponent, so no XAML content or menu resource is loaded.
        /// </summary>
        public SysTrayContextMenuView() { }
        public SysTrayContextMenuView (NotifyIcon sysTrayCompactIcon, MouseHook mouseHook)
        {
            _systrayCompactIcon = sysTrayCompactIcon;
            InitializeComponent();
           
            _mouseHook = mouseHook;

            // FindResource throws if the key is missing, so the window's XAML must define
            // sysTrayContextMenu.
            _contextMenu = (ContextMenu)FindResource("sysTrayContextMenu");
        }

        protected override void OnActivated(EventArgs e)
        {
            // DataContext is copied into ViewModel on every activation; a DataContext of another
            // non-null type makes this cast throw.
            ViewModel = (SysTrayContextMenuViewModel)DataContext;            
            base.OnActivated(e);
            // The menu is opened only while closed, so repeated activations do not reset it.
            if (_contextMenu != null && !_contextMenu.IsOpen && ViewModel != null)
            {
                _contextMenu.ItemsSource = ViewModel.SysTrayContextMenuCommands;
                _contextMenu.IsOpen = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing stops the supplied hook from calling into a closed window.
            _mouseHook.MouseDownEvent -= OnMouseDownEvent;
            base.OnClosed(e);
        }

        private void OnSysTrayContextMenuViewLoaded (object sender, RoutedEventArgs e)
        {
            AlignSysTrayContextMenuView();
            // Subscribing only after load means mouse presses before the window is loaded are not
            // seen.
            _mouseHook.MouseDownEvent += OnMouseDownEvent;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Alignment is queued at Render priority instead of running inline, so it runs after
            // the current size change has been processed.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(AlignSysTrayContextMenuView));
        }

        private void AlignSysTrayContextMenuView()
        {
            TaskbarInfo taskbarInfo = null;
            NotifyIconInfo iconInfo = null;
            Rect systrayMenuRect = Rect.Empty;

            // Without a live HwndSource there is no native handle or DPI transform to work with,
            // so alignment is skipped.
            if (!(PresentationSource.FromVisual(this) is HwndSource source) || source.IsDisposed)
            {
                return;
            }

            if (source.Handle == IntPtr.Zero)
            {
                return;
            }

            try
            {
                systrayMenuRect = UnsafeNativeMethods.GetWindowRect(source.Handle);
                iconInfo = NotifyIconInfo.CreateFrom(_systrayCompactIcon);
                taskbarInfo = TaskbarInfo.Create();
            }
            catch (Exception ex)
            {
                // A failure is logged with whatever values were obtained so far. Each native step
                // leaves a value null when it or an earlier step fails, so the check below then
                // ends alignment.
                ex.Data.Add("source", $"{source}");
                ex.Data.Add("iconInfo", $"{iconInfo}");
                ex.Data.Add("taskBarInfo", $"{taskbarInfo}");
                ex.Data.Add("systrayMenuRect", $"{systrayMenuRect}");
                this.Log().Error(ex, "Error on AlignSysTrayContextMenuView");
            }

            if (source.IsDisposed || source.CompositionTarget == null || taskbarInfo == null || iconInfo == null || !iconInfo.HoldsValidData)
            {
                return;
            }

            // M11 and M22 are device pixels per WPF unit; at 150% scaling both are 1.5.
            double dpiFactorX = source.CompositionTarget.TransformToDevice.M11;
            double dpiFactorY = source.CompositionTarget.TransformToDevice.M22;
            double top;
            double left;
            // The menu sits 8 device pixels beyond the taskbar's inner edge and is centred on the
            // icon along the taskbar's axis. Example: a bottom taskbar with Top 1040, a 300x200
            // menu and an icon centre X of 1800 give top 832 and left 1650.
            switch (taskbarInfo.ScreenEdge)
            {
                case ScreenEdge.Left:
                    top = iconInfo.Center.Y - systrayMenuRect.Height * 0.5;
                    left = taskbarInfo.Bounds.Right + 8;
                    break;
                case ScreenEdge.Top:
                    top = taskbarInfo.Bounds.Bottom + 8;
                    left = iconInfo.Center.X - systrayMenuRect.Width * 0.5;
                    break;
                case ScreenEdge.Right:
                    top = iconInfo.Center.Y - systrayMenuRect.Height * 0.5;
                    left = taskbarInfo.Bounds.Left - systrayMenuRect.Width - 8;
                    break;
                case ScreenEdge.Bottom:
                    top = taskbarInfo.Bounds.Top - systrayMenuRect.Height - 8;
                    left = iconInfo.Center.X - systrayMenuRect.Width * 0.5;
                    break;
                default:
                    // For an unrecognised edge, the current position is kept, scaled into device
                    // pixels.
                    top = Top * dpiFactorY;
                    left = Left * dpiFactorX;
                    break;
            }

            Rect workingArea = taskbarInfo.ScreenWorkingArea;
            // Horizontal clamp example: with the working area's right edge at 1920, left 1650 and
            // width 300, 1650+300+8=1958 exceeds 1920, so left becomes 1612.
            if (left + systrayMenuRect.Width + 8 > workingArea.Right)
            {
                left = workingArea.Right - systrayMenuRect.Width - 8;
            }
            else if (left < workingArea.Left)
            {
                left = workingArea.Left + 8;
            }

            // Vertically, only overflow past the working area's bottom edge is corrected.
            if (top + systrayMenuRect.Height + 8 > workingArea.Bottom)
            {
                top = workingArea.Bottom - systrayMenuRect.Height - 8;
            }

            // Dividing by the DPI factors turns device pixels back into WPF units, so a left of
            // 1612 at a factor of 1.5 becomes about 1074.67.
            Top = top / dpiFactorY;
            Left = left / dpiFactorX;
        }

        public SysTrayContextMenuViewModel ViewModel
        {
            get => (SysTrayContextMenuViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SysTrayContextMenuViewModel)value;
        }
        /// <summary>
        /// The default is null, so ViewModel stays null until OnActivated copies DataContext into
        /// it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(SysTrayContextMenuViewModel), typeof(SysTrayContextMenuView), new PropertyMetadata(null));

        private void OnMouseDownEvent(object sender, MouseMessageEventArgs e)
        {
            // A press outside the menu closes it, unless some window's view model is active and
            // implements ICannotCloseChildViewModel.
            if (!ClickedInsideClientArea() && !IsAlertShown())
            {
                _contextMenu.IsOpen = false;
                // Close is queued on the dispatcher rather than called directly from the hook
                // callback.
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private bool IsAlertShown()
        {
            // All application windows are scanned; when there is no current application, the
            // null-conditional chain yields null and the method returns false.
            return Application.Current?.Windows?.OfType<Window>()?.FirstOrDefault(w =>
        {
            return w.DataContext is ReactiveViewModel vm && vm.IsActive && vm is ICannotCloseChildViewModel;
        }) != null;
        }

        private bool ClickedInsideClientArea()
        {
            NativeMethods.POINT pointerPositionOnScreen = new NativeMethods.POINT();
            NativeMethods.GetCursorPos(ref pointerPositionOnScreen);
            IntPtr winUnderCursor = NativeMethods.WindowFromPoint(pointerPositionOnScreen);
            // Compares the window under the cursor with the native handle of the menu's
            // presentation source; if the menu has no HwndSource, the comparison is against null
            // and is false.
            return winUnderCursor == (PresentationSource.FromVisual(_contextMenu) as HwndSource)?.Handle;
        }
    }
}
