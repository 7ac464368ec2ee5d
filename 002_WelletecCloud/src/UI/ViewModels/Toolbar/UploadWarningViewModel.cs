/*
 * Builds the header and body text for upload-limit warnings each time a notification arrives. The
 * daily-warning notification produces daily-limit text, and every other notification produces
 * monthly-limit text. The remaining allowance shown is the limit minus its warning threshold,
 * humanized with no decimal places. The Learn More command is built once in the constructor.
 * Dismissal clears the last received notification through the client status.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Models;
using Splat;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class UploadWarningViewModel : BaseNotificationViewModel
{
    private string _headerText;
    private string _contentText;
    private readonly ClientStatus _clientStatus;
    private readonly IUpstreamSyncLimits _upstreamSyncLimits;

    public string HeaderText
    {
        get => _headerText;
        set => this.RaiseAndSetIfChanged(ref _headerText, value);
    }

    public string ContentText
    {
        get => _contentText;
        set => this.RaiseAndSetIfChanged(ref _contentText, value);
    }
    
    public CommandItem LearnMoreCommand { get; private set; }

    public UploadWarningViewModel(CommandItemManager commandItemManager, IUpstreamSyncLimits upstreamSyncLimits, ClientStatus clientStatus)
    {
        _upstreamSyncLimits = upstreamSyncLimits;
        _clientStatus = clientStatus;

        LearnMoreCommand = commandItemManager.CreateLearnMoreCommand();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug($"Activated UploadWarningViewModel");

        base.OnActivated(disposables);
    }

    public override void OnNotification(SysTrayToastNotification notification)
    {
        base.OnNotification(notification);
        
        // Both limits are formatted before the branch, although each branch uses only one of them.
        var dailyUploadLimit = ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.DailyUploadLimit);
        var monthlyUploadLimit = ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.MonthlyUploadLimit);
        
        if (notification == SysTrayToastNotification.DailyUploadLimitWarning)
        {
            // The flag is read from the notification's properties and defaults to false when it is
            // absent.
            bool isAfterMonthlyLimitApplied = ((Notification)notification).GetProperty<bool>("IsAfterMonthlyLimitApplied", false);
            HeaderText 
                = $"{CloudStrings.SystrayCompactMenuUploadLimitWarningHeaderText} {dailyUploadLimit} {CloudStrings.SystrayCompactMenuUploadLimitDailyWarningText}";
            // When the flag is true the daily-warning template is used, and otherwise the other
            // warning template. Both are given the daily limit minus the daily warning limit, so a
            // limit of 100 with a warning limit of 80 shows 20, humanized as a byte size.
            ContentText = string.Format(isAfterMonthlyLimitApplied ? Welletec.Cloud.UI.Localization.Strings.ToolbarDailyUploadWarningText : Welletec.Cloud.UI.Localization.Strings.Toolbar50gbWarningText,
                (ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.DailyUploadLimit - _upstreamSyncLimits.DailyUploadWarningLimit)));
        }
        else
        {
            // This branch handles every notification other than the daily warning. It shows the
            // monthly limit and fills the daily-warning template with the monthly limit minus the
            // monthly warning limit.
            HeaderText = $"{CloudStrings.SystrayCompactMenuUploadLimitWarningHeaderText} {monthlyUploadLimit} {CloudStrings.SystrayCompactMenuUploadLimitMonthlyWarningText}";
            ContentText = string.Format(Welletec.Cloud.UI.Localization.Strings.ToolbarDailyUploadWarningText, (ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.MonthlyUploadLimit - _upstreamSyncLimits.MonthlyUploadWarningLimit)));
        }
    }

    protected override void OnDismiss()
    {
        // Dismisses the notification stored by the base class when OnNotification last ran.
        _clientStatus.SysTrayNotifications.Dismiss(Notification);
    }
}
