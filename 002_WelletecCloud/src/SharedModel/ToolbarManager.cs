/*
 * Opens and closes the toolbar popover and the tray context menu through IWindowViewManager, and
 * launches the PWA root view. IsToolbarActive changes only when OnToolbarOpen and OnToolbarClose
 * are called, and ShowOrCloseToolbar toggles based on it. DisplayPWA starts a metrics event before
 * it shows the view.
 */
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.ViewModels.Pwa;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.SharedModel;

public class ToolbarManager : ReactiveObject, IEnableMetricsEventManager
{
    private readonly IWindowViewManager _windowViewManager;

    private bool _isToolbarActive;
    public bool IsToolbarActive
    {
        get => _isToolbarActive;
        private set => this.RaiseAndSetIfChanged(ref _isToolbarActive, value);
    }

    private readonly PwaFeature _pwaFeature;
    private readonly ToolbarFeature _toolbarFeature;
    private readonly IPlatform _platform;

    public ToolbarManager(
        PwaFeature pwaFeature,
        ToolbarFeature toolbarFeature,
        IWindowViewManager windowViewManager,
        IPlatform platform
    )
    {
        _pwaFeature = pwaFeature;
        _toolbarFeature = toolbarFeature;
        _windowViewManager = windowViewManager;
        _platform = platform;
    }

    public void DisplayPWA(string reasonForPwaLaunch)
    {
        var updateStateManager = Locator.Current.GetService<UpdateStatesManager>();

        // Nothing is shown or recorded when the PWA feature is off or a mandatory update is
        // pending.
        if (!_pwaFeature.IsPwaEnabled || updateStateManager.IsMandatoryUpdateAvailable)
        {
            return;
        }

        // The PWALaunch metrics event carries the launch reason and the WebView browser and
        // assembly versions as properties.
        this.DeleteAndCreateStartEventInfo(MetricsEvent.PWALaunch, (MetricsEventProperties.REASON, reasonForPwaLaunch),
            (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, _platform.GetWebViewBrowserVersion()),
            (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, _platform.GetWebViewAssemblyVersion()));

        _windowViewManager.DisplayRootViewFor<PwaViewModel>();
    }

    public void ShowToolbar()
    {
        _windowViewManager.ShowPopover<ToolbarViewModel>();
    }

    public void CloseToolbar()
    {
        // Closes the toolbar's own popovers first, then the base toolbar popover, then the tray
        // context menu.
        _windowViewManager.CloseToolbarPopovers<BaseToolbarViewModel>();
        _windowViewManager.ClosePopover<BaseToolbarViewModel>();
        CloseCloudContextMenu();
    }

    public void OnToolbarClose()
    {
        IsToolbarActive = false;
    }

    public void OnToolbarOpen()
    {
        IsToolbarActive = true;
    }

    public void ShowOrCloseToolbar()
    {
        // Depends on OnToolbarOpen and OnToolbarClose having been called to keep the flag current.
        if (IsToolbarActive)
        {
            CloseToolbar();
        }
        else
        {
            ShowToolbar();
        }
    }

    public void CloseCloudContextMenu()
    {
        _windowViewManager.ClosePopover<SysTrayContextMenuViewModel>();
    }
}
