/*
 * Backs the initial-backup popover in the toolbar. Its "View files" command can run only while the
 * PWA feature reports it is enabled. Both that command and a dismissal close the toolbar and also
 * dismiss the persistent ShowInitialBackup tray notification, so the popover does not stay open.
 */
using Welletec.CrossCutting;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Splat;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class InitialBackupViewModel : BaseNotificationViewModel , IEnableMetricsEventManager
{
    private readonly ToolbarManager _toolbarManager;
    private readonly PwaFeature _pwaFeature;
    private readonly ISysTrayNotifications _sysTrayNotifications;

    public CommandItem ViewFilesCommand { get; private set; }

    public InitialBackupViewModel(ToolbarManager toolbarManager, PwaFeature pwaFeature, ClientStatus clientStatus)
    {
        _toolbarManager = toolbarManager;
        _pwaFeature = pwaFeature;
        _sysTrayNotifications = clientStatus.SysTrayNotifications;
    }
    
    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug($"OnActivated InitialBackupViewModel");
        
        base.OnActivated(disposables);

        var executeIf = this.WhenAnyValue(x => x._pwaFeature.IsPwaEnabled).ObserveOnMainScheduler();
        // The command is created again on each activation. Its canExecute follows IsPwaEnabled,
        // delivered on the main scheduler, so the button turns on and off with that flag.
        ViewFilesCommand = new CommandItem("ViewFiles", "View files", OnViewFiles,
            canExecute: executeIf);
    }
    
    protected override void OnDismiss()
    {
        DismissAndClose();
    }
    
    /// <summary>
    /// The metrics event is recorded first. Then the PWA opens with "toolbar" as its source, and
    /// the toolbar and popover are closed last.
    /// </summary>
    private void OnViewFiles()
    {
        this.CreateSingleEventInfo(MetricsEvent.CloudToolbar, (MetricsEventProperties.SELECTION, Constants.VIEW_FILES));
        _toolbarManager.DisplayPWA("toolbar");
        DismissAndClose();
    }

    private void DismissAndClose()
    {
        _toolbarManager.CloseToolbar();
        
        // initial backup popover is persistent hence it needs to be closed manually
        _sysTrayNotifications.Dismiss(SysTrayToastNotification.ShowInitialBackup);
    }
}
