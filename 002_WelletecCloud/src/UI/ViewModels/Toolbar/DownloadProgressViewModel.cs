/*
 * A notification view model that offers a settings command and takes its notification off the
 * system tray when dismissed. The command is built on each activation, so it is null until the
 * first one. Running it closes the toolbar first and then shows the settings view inside the
 * devices conductor.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Devices;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class DownloadProgressViewModel : BaseNotificationViewModel
{
    private readonly SharedModel.ToolbarManager _toolbarManager;
    private readonly IWindowViewManager _windowViewManager;
    private readonly ISysTrayNotifications _sysTrayNotifications;

    public CommandItem OpenSettingsCommand { get; private set; }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        OpenSettingsCommand = new CommandItem(Strings.ToolbarSettingsText, Strings.ToolbarSettingsText, OnShowSettings);
    }

    protected override void OnDismiss()
    {
        // Removes this notification from the tray notifications taken from the client status at
        // construction.
        _sysTrayNotifications.Remove(Notification);
    }

    public DownloadProgressViewModel(SharedModel.ToolbarManager toolbarManager, IWindowViewManager windowViewManager, ClientStatus clientStatus) : 
        base()
    {
        _toolbarManager = toolbarManager;
        _windowViewManager = windowViewManager;
        // Only the tray notifications are kept from the client status.
        _sysTrayNotifications = clientStatus.SysTrayNotifications;
    }

    public override void OnNotification(Welletec.Cloud.Abstractions.SysTrayToastNotification notification)
    {
        base.OnNotification(notification);
    }

    private void OnShowSettings()
    {
        _toolbarManager.CloseToolbar();
        _windowViewManager.DisplayConductorViewFor<SettingsViewModel, MyDevicesViewModel>();
    }
}
