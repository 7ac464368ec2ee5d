/*
 * Backs the feedback settings page. It seeds the email and contact consent from shared app data,
 * then reacts to two observed values. When the selected settings template becomes Feedback, and
 * the user is not returning from the email editor, the form is reset from stored settings and the
 * provider's rating. Submitting writes the consent back, builds a trigger label, and hands the
 * attributes, rating and review to the provider. The email-edit path switches the template and
 * sets a flag that keeps the draft, and the provider's edit result drives a success or error
 * toast.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.Cloud.SharedModel;

namespace Welletec.Cloud.UI.ViewModels
{
    public class FeedbackViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager
    {
        /// <summary>
        /// Variables to store input Values
        /// </summary>
        private readonly FeedbackProvider _feedbackProvider;
        private readonly AppDataContext _appDataContext;
        private string _feedbackReview;
        private int _feedbackRatings;
        private string _trigger;
        private string _email;
        private bool _canContactUserForFeedback;
        private ToastNotificationType _toastMsgType;
        private string _toastMsgTitle;
        private string _toastMsgDesc;
        private bool _showToastNotification;
        /// <summary>
        /// Set when the user opens the email editor. While it is true, returning to the Feedback
        /// template keeps the typed review and rating instead of resetting them. Submit and
        /// back-to-settings clear it.
        /// </summary>
        private bool _isEditEmailClicked;

        public ReactiveCommand<Unit, Unit> SubmitCommand { get; }
        public ReactiveCommand<Unit, Unit> EditEmailCommand { get; }
        public ReactiveCommand<Unit, Unit> BackToSettingsCommand { get; }

        
        /// <summary>
        /// Variables to expose Properties to View
        /// </summary>
        public bool CanContactUserForFeedback
        {
            get => _canContactUserForFeedback;
            set => this.RaiseAndSetIfChanged(ref _canContactUserForFeedback, value);
        }

        public string Email
        {
            get => _email;
            set => this.RaiseAndSetIfChanged(ref _email, value);
        }
        public string FeedbackReview
        {
            get => _feedbackReview;
            set => this.RaiseAndSetIfChanged(ref _feedbackReview, value);
        }

        public int FeedbackRatings
        {
            get => _feedbackRatings;
            set => this.RaiseAndSetIfChanged(ref _feedbackRatings, value);
        }
        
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
        /// Holds the two subscriptions made in the constructor so they can be disposed together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();

        public FeedbackViewModel(FeedbackProvider feedbackProvider, AppDataContext appDataContext)
        {
            _feedbackProvider = feedbackProvider;
            _appDataContext = appDataContext;
            Email = appDataContext.ClientStatus.UserInfo.ContactEmail;
            CanContactUserForFeedback = appDataContext.UserSettings.CanContactUserForFeedback;

            SubmitCommand = ReactiveCommand.Create(SubmitCommandMethod);
            EditEmailCommand = ReactiveCommand.Create(EditEmailImpl);
            BackToSettingsCommand = ReactiveCommand.Create(BackToSettingsCommandImpl);

            // Cleared before subscribing so the first value observed is null, which ShowEmailPopup
            // ignores; without this, a leftover result from an earlier edit would raise a toast at
            // once.
            _feedbackProvider.IsEditEmailSuccess = null;
            // Only changes of the result reach ShowEmailPopup; the same value arriving again does
            // not call it a second time.
            this.WhenAnyValue(x => x._feedbackProvider.IsEditEmailSuccess)
                .DistinctUntilChanged()
                .Subscribe(ShowEmailPopup)
                .DisposeWith(_subscriptions);

            // WhenAnyValue also emits the current template on subscription, so a view model
            // created while Feedback is already selected initializes immediately.
            this.WhenAnyValue(x => x._appDataContext.SettingsSelectedTemplate)
                .DistinctUntilChanged()
                .Subscribe(InitializeFeedback)
                .DisposeWith(_subscriptions);
        }

        void InitializeFeedback(SettingsTemplateEnum template)
        {
            // Example: the template switches to Feedback with the flag false, so the form resets.
            // The template returns to Feedback from EditEmail with the flag true, so the form is
            // left untouched and the draft survives.
            if (template == SettingsTemplateEnum.Feedback && _isEditEmailClicked == false)
            {
                // Metrics
                this.CreateStartEventInfo(MetricsEvent.UserFeedback);

                FeedbackReview = string.Empty;
                CanContactUserForFeedback = _appDataContext.UserSettings.CanContactUserForFeedback;
                FeedbackRatings = _feedbackProvider.Ratings;
            }
        }
        
        public async void SubmitCommandMethod()
        {
            // Update Settings for CanContactUserForFeedback
            _appDataContext.UserSettings.CanContactUserForFeedback = CanContactUserForFeedback;
            
            // Example: an automated trigger with ReportingFeedbackDays of 7 gives "7_day", and any
            // non-automated submit gives "manual".
            _trigger = _feedbackProvider.IsAutomatedFeedbackTrigger
                ? (_feedbackProvider.ReportingFeedbackDays + "_day")
                : "manual";
            
            //Populate Additional Instructions
            _feedbackProvider.PopulateAdditionalAttributes(CanContactUserForFeedback, Email);
            
            // Remove Notification
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.RateYouExperience);

            // The additional attributes are populated before this call, so the submission sees the
            // current consent and email.
            _feedbackProvider.FeedbackSubmitted(FeedbackRatings, FeedbackReview, _trigger);

            // The chained assignment clears the edit flag, then hides the toast; both end up
            // false.
            ShowToastNotification = _isEditEmailClicked = false;
        }

        public void BackToSettingsCommandImpl()
        {
            _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.Empty;
            // Resetting the provider's rating means the next Feedback visit starts from 0 through
            // InitializeFeedback.
            _feedbackProvider.Ratings = 0;
            ShowToastNotification = _isEditEmailClicked = false;
        }
        
        /// <summary>
        /// Does the same template and rating reset as BackToSettingsCommandImpl, but leaves the
        /// toast and the edit flag as they are.
        /// </summary>
        public void CloseGoBackToSettings()
        {
            _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.Empty;
            _feedbackProvider.Ratings = 0;
        }


        /*
         * Edit Email return to FeedbackViewModel
         */
        private void EditEmailImpl()
        {
            _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.EditEmail;
            _isEditEmailClicked = true;
            ShowToastNotification = false;
        }
        
        /// <summary>
        /// A null value means there is no edit result yet, so nothing is shown. True shows a
        /// success toast and refreshes Email from the user info. False shows an error toast and
        /// leaves Email unchanged.
        /// </summary>
        private void ShowEmailPopup(bool? isEditSuccess)
        {
            if (isEditSuccess is not null)
            {
                if (isEditSuccess == true)
                {
                   ToastMsgType = ToastNotificationType.Success;
                   ToastMsgTitle = Strings.EmailUpdateSuccessNotification;
                   ToastMsgDesc = string.Empty; 
                   ShowToastNotification = true;
                   Email = _appDataContext.ClientStatus.UserInfo.ContactEmail; 
                   return;
                }
                
                ToastMsgType = ToastNotificationType.Error;
                ToastMsgTitle = Strings.EmailUpdateFailureNotification;
                ToastMsgDesc = string.Empty; 
                ShowToastNotification = true;
            }
        }
    }
}
