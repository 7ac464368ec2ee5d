/*
 * Holds the plain row and bar models for storage usage and three small dialog view models used
 * around plan changes. The two confirm dialogs show or hide themselves through ShowConfirmDialog:
 * their CancelCommand sets it to false, and ConfirmCommand is left for the owner to assign. The
 * cancel-plan dialog also ends the pending CancelPlan metrics event as a kept plan. The
 * continue-plan view model closes with a true or false result and can open the carrier's online
 * account page.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Data;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Caliburn.Micro;

namespace Welletec.Cloud.UI.ViewModels;

/// <summary>
/// Plain holder for one account row. It raises no change notifications, so edits made after binding
/// are not seen by a bound view.
/// </summary>
public class UsageListModel
{
    public string AccountName { get; set; }

    public string UsageText { get; set; }

    public double Usage { get; set; }

    public string StorageColor { get; set; }

    public bool IsOwner { get; set; }
}

/// <summary>
/// Plain holder for one bar segment, with no change notifications.
/// </summary>
public class StorageBarModel
{
    public double Storage { get; set; }

    public double BarWidth { get; set; }

    public string StorageColor { get; set; }
}

/// <summary>
/// Has two title and description pairs, where the generic confirmation dialog has one of each.
/// </summary>
public class CancelPlanDialogViewModel : ReactiveViewModel, IEnableMetricsEventManager
{
    private bool _showConfirmDialog;
    private string _confirmMessageTitle;
    private string _confirmMessageTitle2;
    private string _confirmMessageDescription;
    private string _confirmMessageDescription2;
    private string _confirmCommandText;
    private string _cancelCommandText;

    public string ConfirmMessageTitle
    {
        get { return _confirmMessageTitle; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageTitle, value); }
    }
    public string ConfirmMessageTitle2
    {
        get { return _confirmMessageTitle2; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageTitle2, value); }
    }
    public string ConfirmMessageDescription
    {
        get { return _confirmMessageDescription; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageDescription, value); }
    }
    public string ConfirmMessageDescription2
    {
        get { return _confirmMessageDescription2; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageDescription2, value); }
    }
    public string ConfirmCommandText
    {
        get { return _confirmCommandText; }
        set { this.RaiseAndSetIfChanged(ref _confirmCommandText, value); }
    }
    public string CancelCommandText
    {
        get { return _cancelCommandText; }
        set { this.RaiseAndSetIfChanged(ref _cancelCommandText, value); }
    }
    public bool ShowConfirmDialog
    {
        get { return _showConfirmDialog; }
        set { this.RaiseAndSetIfChanged(ref _showConfirmDialog, value); }
    }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    /// <summary>
    /// ConfirmCommand is not created here and has a public setter, so it stays null until the owner
    /// assigns one.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; set; }

    public CancelPlanDialogViewModel()
    {
        CancelCommand = ReactiveCommand.Create(() =>
        {
            // Declining the cancellation ends the pending CancelPlan event with its category set
            // to "keep-plan" before the dialog hides.
            var endProperties = this.GetStartEventInfo(MetricsEvent.CancelPlan);
            endProperties.EventName.Category = "keep-plan";
            endProperties.End();
            ShowConfirmDialog = false;
        });
    }
}

public class ConfirmationDialogViewModel : ReactiveViewModel
{
    private bool _showConfirmDialog;
    private string _confirmMessageTitle;
    private string _confirmMessageDescription;
    private string _confirmCommandText;
    private string _cancelCommandText;

    public string ConfirmMessageTitle
    {
        get { return _confirmMessageTitle; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageTitle, value); }
    }
    public string ConfirmMessageDescription
    {
        get { return _confirmMessageDescription; }
        set { this.RaiseAndSetIfChanged(ref _confirmMessageDescription, value); }
    }
    public string ConfirmCommandText
    {
        get { return _confirmCommandText; }
        set { this.RaiseAndSetIfChanged(ref _confirmCommandText, value); }
    }
    public string CancelCommandText
    {
        get { return _cancelCommandText; }
        set { this.RaiseAndSetIfChanged(ref _cancelCommandText, value); }
    }
    public bool ShowConfirmDialog
    {
        get { return _showConfirmDialog; }
        set { this.RaiseAndSetIfChanged(ref _showConfirmDialog, value); }
    }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    /// <summary>
    /// As in the cancel-plan dialog, the owner supplies ConfirmCommand.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; set; }

    public ConfirmationDialogViewModel()
    {
        CancelCommand = ReactiveCommand.Create(() =>
        {
            ShowConfirmDialog = false;
        });
    }
}

/// <summary>
/// Reads the online account URL and the current plan once at construction.
/// </summary>
public class ContinueCurrentPlanViewModel : ReactiveViewModel
{
    private readonly IPlatform _platform;
    private readonly string _accountOnlineUrl;

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> KeepPlanCommand { get; }
    public ReactiveCommand<Unit, Unit> AccountOnlineCommand { get; }
    public IStoragePlan CurrentPlan { get; }

    public ContinueCurrentPlanViewModel(
        IPlatform platform,
        AppDataContext appDataContext, IStoragePlanProvider plansProvider)
    {
        _platform = platform;
        _accountOnlineUrl = appDataContext.NetworkConfig.Carriers.OTTLoginUrl;
        // A snapshot of the provider's plan taken at construction. Later plan changes are not
        // reflected here.
        CurrentPlan = plansProvider.CurrentUserPlan;
        CancelCommand = ReactiveCommand.Create(Cancel);
        KeepPlanCommand = ReactiveCommand.Create(KeepPlan);
        AccountOnlineCommand = ReactiveCommand.Create(AccountOnline);
    }

    private void AccountOnline()
    {
        _platform.OpenWebPage(_accountOnlineUrl);
    }

    private void KeepPlan()
    {
        // Caliburn.Micro's TryCloseAsync passes true as the dialog result for keeping the plan.
        // Cancel passes false.
        TryCloseAsync(true);
    }

    private void Cancel()
    {
        TryCloseAsync(false);
    }
}
