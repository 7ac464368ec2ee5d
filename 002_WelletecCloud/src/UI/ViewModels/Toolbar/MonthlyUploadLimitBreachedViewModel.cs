/*
 * Fills in the header and body text for a breached monthly upload limit each time the view
 * activates. It uses the inherited text properties, limit value and UploadLimits formatter. The
 * text is built only at activation, so config changes made while the view is active show up on the
 * next activation.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class MonthlyUploadLimitBreachedViewModel : BaseUploadWarningViewModel
{
    private readonly AppDataContext  _context;
    private readonly ISysTrayNotifications _sysTrayNotifications;

    public MonthlyUploadLimitBreachedViewModel(CommandItemManager commandItemManager, IUpstreamSyncLimits upstreamSyncLimits, AppDataContext context) : base(commandItemManager, upstreamSyncLimits)
    {
        _context = context;
        _sysTrayNotifications = context.ClientStatus.SysTrayNotifications;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug($"Activated MonthlyUploadLimitBreachedViewModel");

        base.OnActivated(disposables);
        
        DisplayMessage();
    }

    private void DisplayMessage()
    {
        HeaderText = $"{CloudStrings.SystrayCompactMenuMonthlyUploadBreachedHeader} {MonthlyUploadLimit} {CloudStrings.SystrayCompactMenuUploadLimitMonthlyWarningText}";
        // The first format slot gets the reduced daily limit that applies after the monthly limit.
        // The second gets the normal daily limit, so the message can contrast the two.
        ContentText = string.Format(Welletec.Cloud.UI.Localization.Strings.ToolbarMonthlyUploadBreachedMessage, UploadLimits(_context.NetworkConfig.Config.DailyUploadLimitAfterMonthlyLimit), UploadLimits(_context.NetworkConfig.Config.DailyUploadLimit));
    }

    protected override void OnDismiss()
    {
        // Dismisses whichever notification this view last received, through the client status's
        // tray notifications.
        _sysTrayNotifications.Dismiss(Notification);
    }
}
