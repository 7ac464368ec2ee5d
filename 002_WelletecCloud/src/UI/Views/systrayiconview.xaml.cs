/*
 * Presents a WinForms NotifyIcon as a ReactiveUI view of SystrayIconViewModel. The constructor
 * stores dependencies and subscribes to user-preference changes. Initialize must then be called to
 * bind the icon and make it visible. Icons come from a resource chosen by icon type and by the
 * light or dark theme read from the registry. Throttled clicks are routed to SystrayManager, and
 * config load errors open the toolbar and show an error icon.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Views.Toolbar;
using Caliburn.Micro;
using Microsoft.Win32;
using ReactiveUI;

using Splat;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Reactive.Disposables;
using System.Reactive;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for SystrayIconView.xaml
/// </summary>
public class SystrayIconView : IViewFor<SystrayIconViewModel>, IEnableLogger, IDisposable
{
    /// <summary>
    /// Static, so each constructed view replaces the one icon shared by all instances.
    /// </summary>
    private static NotifyIcon _systrayIcon;
    private IDisposable? _iconBinding;
    private IDisposable? _systrayObservable;

    private ThemeMode _themeMode;

    private readonly IWindowViewManager _windowViewManager;


    public SystrayIconView(SystrayIconViewModel viewModel, NotifyIcon systrayIcon, IWindowViewManager windowViewManager)
    {
        ViewModel = viewModel;
        _windowViewManager = windowViewManager;
        _systrayIcon = systrayIcon;

        SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
    }

    public void Initialize()
    {
        SetupViewModelBindings();
        SetupSystrayIcon();
    }

    private void SetupSystrayIcon()
    {
        _systrayIcon.Visible = true;
        // The theme must be read before choosing an icon, because GetIconFromResource picks the
        // variant by _themeMode.
        GetAndSetThemeModeFromRegistry();
            
        _systrayIcon.Icon = Platform.Platform.GetIconFromResource(SystrayIcons.NormalClone, _themeMode);

        // Throttle emits a click only after 100 ms without another, so a burst gives one toggle
        // using the last event. ObserveOn then moves handling to the UI thread, where the windows
        // are opened.
        _systrayObservable = Observable.FromEventPattern(
            eh => RegisterClick(_systrayIcon, eh, true),
            eh => RegisterClick(_systrayIcon, eh, false))
            .Throttle(TimeSpan.FromSeconds(0.1))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                // Click args are cast to MouseEventArgs to read the button; buttons other than
                // left or right do nothing.
                var systrayMouseEvent = (MouseEventArgs) x.EventArgs;
    
                if (systrayMouseEvent.Button == MouseButtons.Left)
                {
                    SystrayManager.ShowOrCloseToolbar();
                }
                else if (systrayMouseEvent.Button == MouseButtons.Right)
                {
                    SystrayManager.ShowOrCloseContextMenu();                    
                }
            });
          
        // ConfigLoadErrors is a nullable bool, and null leaves the toolbar and icon unchanged.
        this.WhenAnyValue(x => x.ViewModel.ConfigLoadErrors)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(OnConfigLoadError);
    }

    private void SetupViewModelBindings()
    {
        _iconBinding = this.OneWayBind(ViewModel,
                                       vm => vm.SystrayIcon,
                                       vw => vw.SystrayIcon,
                                       value => Platform.Platform.GetIconFromResource(value, _themeMode)); // Convert icon type to a system icon
    }

    private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only General preference changes re-read the theme and redraw the view model's current
        // icon.
        if (e.Category == UserPreferenceCategory.General)
        {
            GetAndSetThemeModeFromRegistry();
            _systrayIcon.Icon = Platform.Platform.GetIconFromResource(this.ViewModel.SystrayIcon, _themeMode);
        }
    }

    private void GetAndSetThemeModeFromRegistry()
    {
        // A SystemUsesLightTheme value of 1 selects Light; any other value selects Dark.
        if (Convert.ToInt32(RegUtil.GetValue(Microsoft.Win32.RegistryHive.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "SystemUsesLightTheme", true)) == 1)
            _themeMode = ThemeMode.Light;
        else
            _themeMode = ThemeMode.Dark;
    }

    private void OnConfigLoadError(bool? error)
    {
        if (error == true)
        {
            // Try to open the toolbar, it will handle showing the failure message.
            try
            {
                // If opening the toolbar throws, the error is logged and a generic error modal is
                // shown instead. In both cases the icon then switches to Error.
                SystrayManager.ShowToolbar();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to load Toolbar");
                _windowViewManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>();
            }

            _systrayIcon.Icon = Platform.Platform.GetIconFromResource(SystrayIcons.Error, _themeMode);
        }
        else if (error == false)
        {
            // False closes the toolbar; null takes neither branch.
            SystrayManager.CloseToolbar();
        }
    }

    /// <summary>
    /// Adds the handler when register is true and removes it otherwise. Exceptions are logged, not
    /// rethrown.
    /// </summary>
    public void RegisterClick(NotifyIcon item, EventHandler eh, bool register)
    {
        try
        {
            if (register)
            {
                item.Click += eh;
            }
            else
            {
                item.Click -= eh;
            }
        }
        catch(Exception ex) 
        {
            this.Log().Error(ex, "Error on Register Click SystrayIconView");
        }
    }

    #region Delegate

    /// <summary>
    /// where SystrayIcon will map value from ViewModel
    /// </summary>
    public Icon SystrayIcon
    {
        // Target of the one-way binding; setting it replaces the tray icon directly.
        get => _systrayIcon.Icon;
        set => _systrayIcon.Icon = value;
    }

    public string SystrayIconMessage
    {
        get => _systrayIcon.Text;
        set => _systrayIcon.Text = value;
    }

    #endregion

    public void Dispose()
    {
        _systrayObservable?.Dispose();
        _systrayObservable = null;

        _iconBinding?.Dispose();
        _iconBinding = null;

        // The NotifyIcon is disposed last, after the click and binding subscriptions are released.
        _systrayIcon.Dispose();
    }

    #region IViewFor

    object? IViewFor.ViewModel { get => ViewModel; set => ViewModel = (SystrayIconViewModel?)value; }

    public SystrayIconViewModel? ViewModel { get; set; }

    #endregion
}
