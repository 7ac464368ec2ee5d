/*
 * Finds, shows, activates, closes and queries WPF windows for view models resolved from Splat's
 * Locator, using Caliburn.Micro's IWindowManager to create them. WPF windows may only be touched
 * from their owning thread, so every public member moves its work onto Application.Current's
 * dispatcher, either through Invoke or by calling itself again when CheckAccess fails. Windows are
 * found by scanning Application.Current.Windows through GetWindow and matching each DataContext
 * against the requested view model type, usually also requiring IsActive. If a window matches, it
 * is restored and brought forward; otherwise a new view model is resolved and shown. Dialog
 * methods pass a settings dictionary for borderless, fixed-size windows and block until the dialog
 * returns a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Views.Toolbar;
using Splat;

namespace ReactiveUI;

/// <summary>
/// Holds no window state of its own: each call looks up the current window list again, so the
/// results follow whatever windows are open at that moment.
/// </summary>
public class WindowViewManager : ReactiveObject, IWindowViewManager
{
    #region Private properties

    private readonly IWindowManager _windowManager;

    #endregion

    #region Public properties

    private ReactiveScreen _activeViewModel;

    public ReactiveScreen ActiveViewModel
    {
        get => _activeViewModel;
        // Raises a property change notification only when the new value differs from the stored
        // one.
        set => this.RaiseAndSetIfChanged(ref _activeViewModel, value);
    }

    #endregion

    #region Constructor

    public WindowViewManager(IWindowManager windowManager)
    {
        _windowManager = windowManager;
    }

    #endregion

    public List<string> GetVisibleWindowsNames()
    {
        // Returns null when there is no running Application. Background priority lets pending
        // higher-priority dispatcher work run before the window list is read.
        return Application.Current?.Dispatcher.Invoke(GetVisibleWindowsNamesInternal, DispatcherPriority.Background);
    }

    public bool ShowConfirmation<TViewModel>(TViewModel viewModel) where TViewModel : IConfirmationViewModel
    {
        // ShowDialogAsync yields a nullable bool, and .Result waits for it; a dialog closed
        // without a result gives null, which is mapped to false below.
        var result = Application.Current.Dispatcher.Invoke(() => _windowManager.ShowDialogAsync(viewModel, null, new Dictionary<string, object>
        {
            { "WindowStyle", WindowStyle.None },
            { "ResizeMode", ResizeMode.NoResize },
        }), DispatcherPriority.Normal).Result;

        if (result == null)
            return false;

        return result.Value;
    }

    /// <summary>
    ///     Displays new view for view model of type TViewModel. If root with view model with type TViewModel is already
    ///     displayed,
    ///     displays view in window otherwise creates new window and display view in it
    /// </summary>
    /// <typeparam name="TViewModel">
    ///     view model type of view to display. View model for view will be resolved with DependancyResolver
    /// </typeparam>
    public void DisplayRootViewFor<TViewModel>() where TViewModel : ReactiveViewModel
    {
        // Does nothing when there is no Application or dispatcher, so callers get no signal that
        // nothing was shown.
        Application.Current?.Dispatcher?.Invoke(() => { InternalDisplayRootViewFor<TViewModel>(); }, DispatcherPriority.Normal);

    }

    /// <summary>
    ///     Displays view from TScreen in window as item in conductor with type TViewModel
    /// </summary>
    /// <typeparam name="TViewModel">
    ///     view model type of conductor in which screen should be displayed. View model for view
    ///     will be resolved with DependancyResolver
    /// </typeparam>
    /// <typeparam name="TScreen">type of screen to display. View model for view will be resolved with DependancyResolver</typeparam>
    public void DisplayConductorViewFor<TViewModel, TScreen>()
        where TViewModel : ReactiveConductor
        where TScreen : ReactiveViewModel
    {
        // Declared outside the try so the catch can report whether resolution produced null.
        TScreen screen = null;

        try
        {
            // Resolved on the calling thread, before moving to the dispatcher.
            screen = Locator.Current.GetService<TScreen>();

            Application.Current?.Dispatcher?.Invoke(
                () => { InternalDisplayConductorViewFor<TViewModel, TScreen>(screen); }, DispatcherPriority.Normal);
        }
        catch (Exception ex)
        {
            // The message starts with the metrics prefix constant, then the exception is rethrown
            // to the caller.
            this.Log().Info(ex, $"{Constants.IncludeFromCloudErrorMetricsEvent}Error occured wheile displaying conductor view: {nameof(TScreen)} with viewmodel: {nameof(TViewModel)},  {$"screen object is null: {screen == null}"}");
            throw ex;
        }
    }

    public void ShowPopover<TViewModel>()
        where TViewModel : ReactiveViewModel
    {
        // A popover goes through the same find-or-create path as a root view.
        DisplayRootViewFor<TViewModel>();
    }

    public void ClosePopover<TViewModel>()
        where TViewModel : ReactiveViewModel
    {
        Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Every window whose DataContext is an active TViewModel is collected, not only
                // the first. The list is copied before closing because closing a window removes it
                // from Application.Windows.
                var window = Application.Current?.Windows?.OfType<Window>().Where(w => w.DataContext is TViewModel { IsActive: true })?.ToList()?.Where(window => window is not null);
                window.ToList().ForEach(x => x.Close());
            }
            , DispatcherPriority.Normal);
    }

    public void TryCloseConductor<TViewModel>()
        where TViewModel : ReactiveConductor
    {
        Application.Current?.Dispatcher?.Invoke(InternalTryCloseConductor<TViewModel>,
            DispatcherPriority
                .Background);
    }

    public bool IsWindowActive<TViewModel>()
        where TViewModel : ReactiveConductor
    {
        // True when at least one window has an active TViewModel as its DataContext.
        return Application.Current.Dispatcher.Invoke(InternalIsWindowActive<TViewModel>, DispatcherPriority.Normal);
    }

    public bool? DisplayModalDialog<TParentViewModel, TDialogViewModel>(CancellationToken cancellationToken) where TDialogViewModel : ReactiveViewModel
    {
        // Resolved on the calling thread; the settings make a borderless, transparent window that
        // is hidden from the taskbar.
        var viewModel = Locator.Current.GetService<TDialogViewModel>();

        return Application.Current.Dispatcher.Invoke(() => _windowManager.ShowDialogAsync(viewModel, null, new Dictionary<string, object>
        {
            { "WindowStyle", WindowStyle.None },
            { "ResizeMode", ResizeMode.NoResize },
            { "ShowInTaskbar", false },
            { "AllowsTransparency", true },
            { "Background", new SolidColorBrush(Colors.Transparent) },
            { "Panel.ZIndex", "1000" }
        })).Result;
    }

    public bool? DisplayModalDialogWithParams<TParentViewModel, TDialogViewModel, Tparams>(Tparams args, CancellationToken cancellationToken) where TDialogViewModel : ReactiveViewModel
    {

        // The resolved view model must implement IParams: it receives args through FetchArguments
        // before it is shown, and if it doesn't, the as-cast yields null and the call throws.
        var viewModel = Locator.Current.GetService<TDialogViewModel>();

        (viewModel as IParams).FetchArguments(args);

        // The token goes to Dispatcher.Invoke, so it can cancel the work while it is still queued.
        return Application.Current.Dispatcher.Invoke(() => _windowManager.ShowDialogAsync(viewModel, null, new Dictionary<string, object>
        {
            { "WindowStyle", WindowStyle.None },
            { "ResizeMode", ResizeMode.NoResize },
            { "ShowInTaskbar", false },
            { "AllowsTransparency", true },
            { "Background", new SolidColorBrush(Colors.Transparent) },
            { "Panel.ZIndex", "1000" }
        }), DispatcherPriority.Normal, cancellationToken).Result;
    }

    public void DisplayorHideOverlay<TParentViewModel>(bool isDisplay)
         where TParentViewModel : ReactiveViewModel
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Off the UI thread the method calls itself again on the dispatcher and returns; the rest
        // runs only on the UI thread.
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.Invoke(() => DisplayorHideOverlay<TParentViewModel>(isDisplay), DispatcherPriority.Normal);
            return;
        }

        // Unlike most lookups this one doesn't require IsActive.
        var parentWindow = GetWindow<TParentViewModel>(w => w.DataContext is TParentViewModel) ;
        if (parentWindow is null)
            return;
        // Assumes the window's content is a StackPanel; any other content throws
        // InvalidCastException.
        var parentPanel = ((StackPanel)parentWindow.Content);
        if (!isDisplay)
        {
            // Hiding removes only the first ToolTipOverlay found.
            var overlay = parentPanel.Children.OfType<ToolTipOverlay>().FirstOrDefault();

            if(overlay is not null)
                parentPanel.Children.Remove(overlay);
            return;
        }

        // The parent window must be a ToolbarView, or these casts throw.
        var content = ((ToolbarView)parentWindow).Content;
        var bottomNotification = ((ToolbarView)parentWindow).BottomNotification;

        var overlaybg = new ToolTipOverlay
        {
            
        };

        var contentindex = parentPanel.Children.IndexOf(content);
        var bottomNotificationIndex = parentPanel.Children.IndexOf(bottomNotification);

        overlaybg.Width = parentWindow.Width;
        // Example: content 400 high and bottom notification 50 high give a 450-high overlay, a top
        // margin of -450, and an insert position just after the later of the two elements, so the
        // negative margin pulls the overlay up over both.
        overlaybg.Height = content.ActualHeight + bottomNotification.ActualHeight;

        overlaybg.Margin = new Thickness(0, -overlaybg.Height, 0, 0);

        parentPanel.Children.Insert(Math.Max(parentPanel.Children.IndexOf(content), parentPanel.Children.IndexOf(bottomNotification)) + 1, overlaybg);

        // Keeps the overlay's size in step with the window while the panel resizes.
        void app(object sender, SizeChangedEventArgs args)
        {
            overlaybg.Width = parentWindow.Width;
            overlaybg.Height = content.ActualHeight + bottomNotification.ActualHeight;
        }

        // A new handler is attached on each display call.
        parentPanel.SizeChanged += app;
    }

    public bool? DisplayPositionalModalDialog<TParentViewModel, TDialogViewModel>(double verticalOffset, double horizontalOffset, CancellationToken cancellationToken) where TDialogViewModel : ReactiveViewModel
    {
        var dispatcher = Application.Current.Dispatcher;
        // Re-enters on the UI thread so the window lookup and event wiring below run there.
        if (!dispatcher.CheckAccess())
            return dispatcher.Invoke(() => DisplayPositionalModalDialog<TParentViewModel, TDialogViewModel>(verticalOffset, horizontalOffset, cancellationToken), DispatcherPriority.Normal, cancellationToken);

        var viewModel = Locator.Current.GetService<TDialogViewModel>();

        var parentWindow = GetWindow<TParentViewModel>(w =>
        {
            return w.DataContext is TParentViewModel;
        });

        // Returns false when no window has a TParentViewModel DataContext.
        if (parentWindow is null)
            return false;

        // When the parent moves, each owned window's Top is set again to the parent's Top plus
        // verticalOffset; Left isn't changed.
        void app(object s, EventArgs e)
        {
            foreach (var t in parentWindow.OwnedWindows)
            {
                var cltd = (Window)t;
                cltd.Top = parentWindow.Top + verticalOffset;
            }
        }

        parentWindow.LocationChanged += app;

        // Owner is set to the parent so the dialog appears in OwnedWindows and follows the handler
        // above. Any exception while showing it gives false.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                return _windowManager.ShowDialogAsync(viewModel, null, new Dictionary<string, object>
                {
                    { "WindowStyle", WindowStyle.None },
                    { "ResizeMode", ResizeMode.NoResize },
                    { "ShowInTaskbar", false },
                    { "AllowsTransparency", true },
                    { "Background", new SolidColorBrush(Colors.Transparent) },
                    { "Panel.ZIndex", "1000" },
                    { "WindowStartupLocation", WindowStartupLocation.Manual },
                    { "Top", parentWindow.Top + verticalOffset },
                    { "Left", parentWindow.Left + horizontalOffset },
                    { "Owner", parentWindow }
                }).Result;
            }
            catch
            {
                return false;
            }
        }, DispatcherPriority.Normal, cancellationToken);
       
    }

    #region Private methods

    private void InternalTryCloseConductor<TViewModel>()
        where TViewModel : ReactiveConductor
    {
        // Asks the active TViewModel conductor to close itself; the returned task is not awaited.
        var window = GetWindow<TViewModel>(w => w.DataContext is TViewModel { IsActive: true }) as Window;
        ((TViewModel)window?.DataContext)?.TryCloseAsync();
    }

    private void InternalDisplayConductorViewFor<TViewModel, TScreen>(TScreen screen)
        where TViewModel : ReactiveConductor
        where TScreen : ReactiveViewModel
    {
        // A null screen shows nothing.
        if (screen == null)
            return;

        var win = GetWindow<TViewModel>(w => w.DataContext is TViewModel { IsActive: true } ) as Window;

        if (win != null)
        {
            // The DataContext must be a ConductorBaseWithActiveItem of ReactiveScreen, or the cast
            // throws.
            var mainViewModel = (ConductorBaseWithActiveItem<ReactiveScreen>)win.DataContext;

            if (!win.IsVisible)
                win.Show();

            if (win.WindowState == WindowState.Minimized)
                win.WindowState = WindowState.Normal;

            if (!win.Topmost)
            {
                // Setting Topmost to true and then back to false brings the window to the front
                // without leaving it always on top.
                win.Topmost = true;
                win.Topmost = false;
            }
            
            // Screens are compared by DisplayName, so a screen with the same name as the active
            // item is not activated again.
            if (mainViewModel != null && mainViewModel.ActiveItem?.DisplayName != screen.DisplayName)
            {
                mainViewModel.ActivateItemAsync(screen);
            }
        }
        else
        {
            // No active conductor exists, so a new one is resolved and shown, then the screen is
            // activated in it.
            var viewModel = Locator.Current.GetService<TViewModel>();

            _windowManager.ShowWindowAsync(viewModel);
            viewModel.ActivateItemAsync(screen);
        }
    }

    private void InternalDisplayRootViewFor<TViewModel>()
        where TViewModel : ReactiveViewModel
    {
        var win = GetWindow<TViewModel>(w => w.DataContext is TViewModel { IsActive: true });

        // Brings an existing window forward in the same way as InternalDisplayConductorViewFor,
        // but activates no child screen.
        if (win != null)
        {
            if (!win.IsVisible)
                win.Show();

            if (win.WindowState == WindowState.Minimized)
                win.WindowState = WindowState.Normal;

            if (!win.Topmost)
            {
                win.Topmost = true;
                win.Topmost = false;
            }
        }
        else
        {
            var viewModel = Locator.Current.GetService<TViewModel>();
            _windowManager.ShowWindowAsync(viewModel);
        }
    }

    private bool InternalIsWindowActive<TViewModel>()
        where TViewModel : ReactiveConductor
    {
        var window = GetWindow<TViewModel>(w => w.DataContext is TViewModel { IsActive: true });

        return window != null;
    }

    private List<string> GetVisibleWindowsNamesInternal()
    {
        var visibleWindows = new List<string>();

        try
        {
            // Only visible windows that have a DataContext are listed.
            foreach (Window window in Application.Current?.Windows)
            {
                if (window.IsVisible && window.DataContext != null)
                {
                    visibleWindows.Add(GetWindowName(window));
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from GetWindowName, replaces the whole result with a
            // single entry holding the message.
            visibleWindows = new List<string>
            {
                $"GetVisibleWindowsNames: {ex.Message}"
            };
        }

        return visibleWindows;
    }

    private string GetWindowName(Window window)
    {
        var viewModel = window.DataContext as MasterViewModel;
        // For a MasterViewModel the active item's type is reported; if that item is null the call
        // throws, and the exception reaches the catch in GetVisibleWindowsNamesInternal.
        var viewModelType = viewModel != null ? viewModel.ActiveItem : window.DataContext;
        return viewModelType.GetType().ToString();
    }

    #endregion

    /// <summary>
    ///     Closes all the toolbar popup. Only invoke this method when you are certain that
    ///     the view being popped is NOT Docked, as invoking this method will close the popup
    ///     and dispose it.
    /// </summary>
    public void CloseToolbarPopovers<TViewModel>()
        where TViewModel : ReactiveViewModel
    {
        Application.Current?.Dispatcher?.Invoke(() =>
        {
            // Closes only the windows whose active TViewModel also implements
            // IToolbarChildViewModel.
            var window = Application.Current?.Windows?.OfType<Window>()
                .Where(w => w is { DataContext: TViewModel { IsActive: true } viewModel } && viewModel is IToolbarChildViewModel)?.ToList()?.Where(window => window is not null);
            window.ToList().ForEach(x => x.Close());
        }
            , DispatcherPriority.Normal);
    }

    public void CloseAllScreens()
    {
        Application.Current?.Dispatcher?.Invoke(InternalCloseAllScreens, DispatcherPriority.Background);
    }

    private void InternalCloseAllScreens()
    {
        if (Application.Current?.Windows is not null)
        {
            // Walks backwards because each Close removes a window from the collection, which would
            // shift the later indexes.
            for (var i = Application.Current.Windows.Count - 1; i >= 0; i--)
            {
                try
                {
                    // Exceptions are swallowed one window at a time, so the remaining windows are
                    // still closed.
                    Application.Current.Windows[i].Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private Window GetWindow<TViewModel>(Func<Window, bool> filter)
    {
        // Returns the first window that matches, or null when none match or there is no
        // Application.
        return Application.Current?.Windows?.OfType<Window>().FirstOrDefault(filter);
    }
}
