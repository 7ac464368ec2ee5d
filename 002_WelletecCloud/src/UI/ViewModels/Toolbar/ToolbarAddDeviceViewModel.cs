/*
 * Toolbar content that prompts the user to add a device, reusing the plans command under a set-up
 * label. Choosing it records a recent-tab metric with the set-up action, dismisses the tray
 * message and clears the stored restore result, then runs the base behaviour.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class ToolbarAddDeviceViewModel : BaseUserPlansViewModel
{
    private readonly ClientStatus _clientStatus;

    public ToolbarAddDeviceViewModel(ClientStatus clientStatus, IWindowViewManager vmWindowManager, CommandItemActions commandItemActions) 
        : base(vmWindowManager, commandItemActions)
    {
        _clientStatus = clientStatus;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug("OnActivated ToolbarAddDeviceViewModel");

        base.OnActivated(disposables);

        // Set after base.OnActivated runs, so this label is the one in place once activation ends.
        SeePlansCommand.DisplayName = Localization.Strings.ToolbarAddDeviceViewSetUp;
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        
        this.Log().Debug("Deactivated ToolbarAddDeviceViewModel");
    }

    protected override void OnSeePlans()
    {
        this.CreateSingleEventInfo(MetricsEvent.RecentTab, (MetricsEventProperties.ACTION, Constants.SET_UP));

        _clientStatus.SysTrayNotifications.DismissMessage();
        
        // Cleared before the base handler runs.
        _clientStatus.RestoreResult = null;
            
        base.OnSeePlans();
    }
}
