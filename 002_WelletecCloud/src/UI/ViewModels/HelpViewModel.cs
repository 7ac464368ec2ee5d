/*
 * Backs the Help settings screen. Its commands open carrier-configured FAQ and how-to pages, start
 * a mailto link to the support address, or switch the settings view to the feedback template. A
 * toast appears when the feedback provider reports whether a submission succeeded. The constructor
 * clears that result before subscribing, so only outcomes that arrive while the screen exists
 * produce a toast. Activation increments a Help click counter on the pending UserSettings metrics
 * event.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Data;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ByteSizeLib;
using Serilog.Events;
using Welletec.CrossCutting;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;

namespace Welletec.Cloud.UI.ViewModels;

public class HelpViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager
{
    private readonly FeedbackProvider _feedbackProvider;
    private readonly IPlatform _platform;
    private readonly AppDataContext _appDataContext;
    /// <summary>
    /// These toast fields back bound properties, and only ShowToastMessage sets them, from the
    /// feedback submission result.
    /// </summary>
    private ToastNotificationType _toastMsgType;
    private string _toastMsgTitle;
    private bool _showToastNotification;
    private string _toastMsgDesc;
    private string _email;

    public ReactiveCommand<Unit, Unit> Frequently1Command { get; }
    public ReactiveCommand<Unit, Unit> Frequently2Command { get; }
    public ReactiveCommand<Unit, Unit> Frequently3Command { get; }
    public ReactiveCommand<Unit, Unit> HowTo1Command { get; }
    public ReactiveCommand<Unit, Unit> HowTo2Command { get; }
    public ReactiveCommand<Unit, Unit> HowTo3Command { get; }
    public ReactiveCommand<Unit, Unit> HowTo4Command { get; }
    public ReactiveCommand<Unit, Unit> HowTo5Command { get; }
    public ReactiveCommand<Unit, Unit> EmailCommand { get; }
    public ReactiveCommand<Unit, Unit> FeedbackCollectionCommand { get; private set; }
    public ToastNotificationType ToastMsgType
    {
        get => _toastMsgType;
        set => this.RaiseAndSetIfChanged(ref _toastMsgType, value);
    }
    public string ToastMsgTitle
    {
        get => _toastMsgTitle;
        set => this.RaiseAndSetIfChanged(ref _toastMsgTitle, value);
    }
    public string ToastMsgDesc
    {
        get => _toastMsgDesc;
        set => this.RaiseAndSetIfChanged(ref _toastMsgDesc, value);
    }
    public bool ShowToastNotification
    {
        get => _showToastNotification;
        set => this.RaiseAndSetIfChanged(ref _showToastNotification, value);
    }

    /// <summary>
    /// Holds the feedback-result subscription made in the constructor.
    /// </summary>
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new ();
    public HelpViewModel(IPlatform platform, AppDataContext context, FeedbackProvider feedbackProvider)
    {
        _platform = platform;
        _appDataContext = context;
        _feedbackProvider = feedbackProvider;
        // The lambdas capture this carrier config object and read its URL properties when they
        // run, so the current value of each property on that object is used.
        var carrierConfig = _appDataContext.NetworkConfig.Carriers;
        Frequently1Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.FaqUrl); });
        Frequently2Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpFrequently2); });
        Frequently3Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpFrequently3); });
        HowTo1Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpHowTo1); });
        // The second how-to link gets one path segment appended on Windows and a different one on
        // other platforms. The result is fixed when the view model is constructed.
        var howToBackup = carrierConfig.HelpHowTo2;
        if (PlatformHelper.IsRunningOnWindows())
        {
            howToBackup += "128704/";
        }
        else
        {
            howToBackup += "159202/";
        }
        HowTo2Command = ReactiveCommand.Create(() => { NavigateToUrl(howToBackup); });
        HowTo3Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpHowTo3); });
        HowTo4Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpHowTo4); });
        HowTo5Command = ReactiveCommand.Create(() => { NavigateToUrl(carrierConfig.HelpHowTo5); });
        EmailCommand = ReactiveCommand.Create(() => { SendEmail(carrierConfig.HelpEmail); });
        FeedbackCollectionCommand = ReactiveCommand.Create(FeedbackCollectionCommandImpl);
        Email = carrierConfig.HelpEmail;
        //Hide the Toast notification by default.
        //Set it in Reactive so that we can use .DistinctUntilChanged to display one toast notification at atime.
        //If there was an abrupt IsFeedbackReviewSubmissionSuccess change by users, it will ignore those subsequent stream and just display one notification at a time.
        _feedbackProvider.IsFeedbackReviewSubmissionSuccess = null;
        // WhenAnyValue first emits the null set just above, and ShowToastMessage ignores it, so no
        // toast shows on construction.
        this.WhenAnyValue(x => x._feedbackProvider.IsFeedbackReviewSubmissionSuccess)
            .DistinctUntilChanged()
            .Subscribe(ShowToastMessage)
            .DisposeWith(_subscriptions);
    }

    public string Email
    {
        get => _email;
        set => this.RaiseAndSetIfChanged(ref _email, value);
    }

    private void NavigateToUrl(string url)
    {
        _platform.OpenWebPage(url);
    }

    private void SendEmail(string email)
    {
        // The address and the localized subject are escaped before they go into the mailto URI, so
        // that spaces and other reserved characters stay valid in it.
        var emailAddress = Uri.EscapeUriString(email);
        var emailSubject = Uri.EscapeUriString(Strings.SettingsHelpEmailId);
        var url = $"mailto:{emailAddress}?subject={emailSubject}";
        using (Process p = new Process())
        {
            p.StartInfo.FileName = url;
            // With shell execute the OS passes the mailto URI to the default mail handler. Without
            // it, Process.Start would treat the URI as an executable path. Disposing the Process
            // object afterwards releases only the handle and leaves the launched handler running.
            p.StartInfo.UseShellExecute = true;
            p.Start();
        }
    }

    private void FeedbackCollectionCommandImpl()
    {
        // Changes the selected settings template on the shared context to Feedback.
        _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.Feedback;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        ShowGlobalSpinner(false);
        var startEventInfo = this.GetStartEventInfo(MetricsEvent.UserSettings);
        // With no HELP_CLICKS property the counter starts at 1. A stored 4 becomes 5.
        var helpClicks = startEventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.HELP_CLICKS, out var clicks)
                                ? Convert.ToInt32(clicks) + 1
                                : 1;
        startEventInfo.AddProperty(MetricsEventProperties.HELP_CLICKS, helpClicks);
    }

    /// <summary>
    /// Null is ignored. True gives an Info toast with the success title and false gives an Error
    /// toast with the failure title. The description is cleared in both cases, so no text from an
    /// earlier toast remains.
    /// </summary>
    private void ShowToastMessage(bool? isFeedbackReviewSubmissionSuccess)
    {
        if (isFeedbackReviewSubmissionSuccess != null)
        {
            if ((bool)isFeedbackReviewSubmissionSuccess)
            {
                ToastMsgType = ToastNotificationType.Info;
                ToastMsgTitle = Strings.SettingsHelpFeedbackSubmissionSuccessNotification;
            }
            else
            {
                ToastMsgType = ToastNotificationType.Error;
                ToastMsgTitle = Strings.SettingsHelpFeedbackSubmissionFailureNotification;
            }
            ToastMsgDesc = string.Empty;
            ShowToastNotification = true;
        }
    }
}
