/*
 * Confirmation dialog for signing out. The constructor fills the header, confirm and cancel texts
 * from localized strings. Confirming sets the login prompt back to sign-in, lets the toolbar hide,
 * and resets tray notifications and the platform backtrack notification. It then logs out, records
 * Logout and HeartBeat metrics with a logout reason, closes the other screens and finally this
 * dialog. Cancelling only closes the dialog.
 */
using System.Reactive;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using Const = Welletec.Cloud.Abstractions.Constants;

namespace Welletec.Cloud.UI.ViewModels;
public class SignoutViewModel : ReactiveViewModel, IConfirmationViewModel, IEnableMetricsEventManager, ICannotCloseChildViewModel
{
    private readonly AppDataContext _appDataContext;
    private readonly IPlatform _platform;
    
    private string _messageViewHeaderText1;
    private string _messageViewHeaderText2;
    private string _confirmText;
    private string _cancelText;

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public string MessageViewHeaderText1
    {
        get => _messageViewHeaderText1;
        set => this.RaiseAndSetIfChanged(ref _messageViewHeaderText1, value);
    }
    public string MessageViewHeaderText2
    {
        get => _messageViewHeaderText2;
        set => this.RaiseAndSetIfChanged(ref _messageViewHeaderText2, value);
    }
    public string ConfirmText
    {
        get => _confirmText;
        set => this.RaiseAndSetIfChanged(ref _confirmText, value);
    }
    public string CancelText
    {
        get => _cancelText;
        set => this.RaiseAndSetIfChanged(ref _cancelText, value);
    }
    
    public SignoutViewModel(AppDataContext appDataContext, IPlatform platform)
    {
        this._appDataContext = appDataContext;
        this._platform = platform;
        CancelCommand = ReactiveCommand.Create(CancelCommandImpl);
        ConfirmCommand = ReactiveCommand.Create(SignoutCommandImpl);
        MessageViewHeaderText1 = Strings.SignOutMessageViewHeaderText1;
        MessageViewHeaderText2 = Strings.SignOutMessageViewHeaderText2;
        CancelText = Strings.QuitSignOutCancelText;
        ConfirmText = Strings.SignOutText;
    }

    private void SignoutCommandImpl()
    {
        // Set users back to sign-in screen
        _appDataContext.UserSettings.LoginPrompt = LoginPrompts.SignIn.ToString();
        // The prompt is stored as the enum member's name text through ToString, so anything
        // reading it must compare against that string.
        _appDataContext.CanHideToolBar = true;
        _appDataContext.ClientStatus.SysTrayNotifications.Reset();
        // Tray notifications are reset and the platform backtrack notification is cleared before
        // LogOut, so no stale alert remains for the signed-out session.
        _platform.ClearBacktrackSystemNotification();

        _appDataContext.AppStatus.LogOut();
            
        // Metrics //
        this.CreateSingleEventInfo(MetricsEvent.Logout);
            
        // Set params for Metrics //
        this.CreateSingleEventInfo(MetricsEvent.HeartBeat,
            new (string, object)[] { (MetricsEventProperties.REASON, Const.LOG_OUT) });

        //Close all other screens
        CloseAllScreens();
        
        // This dialog closes only after CloseAllScreens has run, making it the last screen to
        // close.
        TryCloseAsync();
    }

    private void CancelCommandImpl()
    {
        // Cancel changes no state; it only closes the dialog.
        TryCloseAsync();
    }
}
