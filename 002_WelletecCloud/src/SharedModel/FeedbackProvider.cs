/*
 * Decides when to ask the user to rate the app and records the outcome both as a metrics event and
 * in user settings. Each time the toolbar becomes active, FeedbackRequired computes a trigger day
 * from how long ago onboarding finished and from the last feedback status. A nonzero trigger,
 * while the user is logged in and the toolbar cannot be hidden, raises a rating toast.
 * SubmitFeedback and CancelFeedback open the UserFeedback event, end it, store the status and
 * date, and reset the trigger to 0 so no new toast is raised. ShareRatings keeps a rating and
 * opens the Help settings page, and FeedbackSubmitted later finishes that flow and clears the kept
 * values.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Reactive.Linq;
using static Welletec.Cloud.Abstractions.MetricsEventManagerMixins;
using static Welletec.Cloud.Abstractions.OnBoardingStatusExtension;

namespace Welletec.Cloud.SharedModel
{
    public class FeedbackProvider : ReactiveObject, IEnableMetricsEventManager, IEnableLogger
    {
        /// <summary>
        /// First automated trigger day
        /// </summary>
        private const int Day1Trigger = 1;

        /// <summary>
        /// Second automated trigger day
        /// </summary>
        private const int Day7Trigger = 7;

        /// <summary>
        /// Mandatory Trigger reset day
        /// </summary>
        private int MandatoryTrigger =>  _appDataContext.NetworkConfig?.Config?.FeedBackResetDays ?? 90;

        private readonly AppDataContext _appDataContext;
        private readonly UpdateSettings _updateSettings;
        private readonly IWindowViewManager _windowViewManager;
        private readonly ToolbarManager _toolbarManager;
        private bool? _isEditEmailSuccess;
        /// <summary>
        /// Set to null at the start of each FeedbackSubmitted call. It then becomes true on
        /// success, or false if ending the metrics event throws.
        /// </summary>
        private bool? _isFeedbackReviewSubmissionSuccess;
        /// <summary>
        /// True while a rating started through ShareRatings is pending. FeedbackSubmitted uses it
        /// to record Submitted, and ClearFeedbackValues resets it.
        /// </summary>
        private bool _isAutomatedFeedbackTrigger;
        /// <summary>
        /// The rating kept by ShareRatings and sent by SubmitFeedback. It is reset to 0 after each
        /// submission attempt.
        /// </summary>
        private int _ratings;

        internal bool? IsEditEmailSuccess
        {
            get => _isEditEmailSuccess;
            set => this.RaiseAndSetIfChanged(ref _isEditEmailSuccess, value);
        }

        internal bool? IsFeedbackReviewSubmissionSuccess
        {
            get => _isFeedbackReviewSubmissionSuccess;
            set => this.RaiseAndSetIfChanged(ref _isFeedbackReviewSubmissionSuccess, value);
        }

        internal bool IsAutomatedFeedbackTrigger
        {
            get => _isAutomatedFeedbackTrigger;
            set => this.RaiseAndSetIfChanged(ref _isAutomatedFeedbackTrigger, value);
        }

        internal int Ratings
        {
            get => _ratings;
            set => this.RaiseAndSetIfChanged(ref _ratings, value);
        }

        /// <summary>
        /// Falls back to DateTime.MinValue when there are no user settings, which gives a very
        /// large day count if subtracted.
        /// </summary>
        private DateTime OnBoardingSetupDate => _appDataContext.UserSettings?.OnBoardingSetupDate ?? DateTime.MinValue;

        /// <summary>
        /// 0 when there are no user settings. A value of 0 also keeps the rating toast from being
        /// shown.
        /// </summary>
        public int ReportingFeedbackDays => _appDataContext.UserSettings?.FeedbackTrigger ?? default;

        public FeedbackProvider(
            AppDataContext appDataContext,
            UpdateSettings updateSettings,
            IWindowViewManager windowViewManager,
            ToolbarManager toolbarManager
        )
        {
            // Member Assignment
            _appDataContext = appDataContext;
            _updateSettings = updateSettings;
            _windowViewManager = windowViewManager;
            _toolbarManager = toolbarManager;

            // Every publish the VM will Raise notification of systray notification
            this.WhenAnyValue(x => x._appDataContext.UserSettings.FeedbackTrigger, x => x._appDataContext.CanHideToolBar, x => x._appDataContext.AppStatus.LoginStatus,
                    (feedbackTrigger, canHide, loginStatus) => (feedbackTrigger, canHide, loginStatus))
                .Select(x => x.feedbackTrigger != 0 && !x.canHide && x.loginStatus.IsLoggedIn)
                .Subscribe(show =>
                {
                    // This subscription only shows the toast and never removes it; SubmitFeedback
                    // and CancelFeedback do the removal.
                    if (show)
                        _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.RateYouExperience);
                }
                );

            // DistinctUntilChanged makes FeedbackRequired run once per switch to active rather
            // than on every repeated true value, and the work runs on the task scheduler.
            this.WhenAnyValue(x => x._toolbarManager.IsToolbarActive)
                .DistinctUntilChanged()
                .ObserveOnTaskScheduler()
                .Subscribe(isToolbarActive =>
             {
                 if (isToolbarActive)
                     FeedbackRequired();
             });
        }

        /// <summary>
        /// Calculated the day where feedback need to render based on number of days from <paramref name="start"/> date.
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private int GetFeedbackTriggerDay(DateTime start)
        {
            int days = DateTime.UtcNow.Subtract(start).Days;

            // Days are whole days, truncated. Examples with the default reset of 90: 3 days gives
            // 1, 30 days gives 7, and 120 days gives 90.
            if (days < Day7Trigger)
                return Day1Trigger;

            if (days < MandatoryTrigger)
            {
                return Day7Trigger;
            }

            return MandatoryTrigger;
        }

        /// <summary>
        /// Updates FeedbackTrigger day when user eligible for FeedBackReview based on Different Combinations
        /// </summary>
        public void FeedbackRequired()
        {
            int onBoardingSetupDays = 0;
            if (_appDataContext.UserSettings.OnBoardingStatus.IsCompleted() == true)
            {
                onBoardingSetupDays = DateTime.UtcNow.Subtract(OnBoardingSetupDate).Days;
            }

            // Having no recorded feedback date counts as 0 days.
            var feedbackDateDays = _appDataContext.UserSettings.FeedbackDate != DateTime.MinValue ? DateTime.UtcNow.Subtract(_appDataContext.UserSettings.FeedbackDate).Days : 0;
            // Nothing changes unless onboarding is completed and at least one full day old.
            // Statuses not matched below leave the trigger as it is.
            if (_appDataContext.UserSettings.OnBoardingStatus.IsCompleted() == true && onBoardingSetupDays > 0)
            {
                switch (_appDataContext.UserSettings.FeedbackStatus)
                {
                    case FeedbackStatus.None:
                    // A None status always gets a trigger. A Submitted status gets one only once
                    // the last feedback is MandatoryTrigger days old, which is 90 unless the
                    // network config overrides it.
                    case FeedbackStatus.Submitted when feedbackDateDays >= MandatoryTrigger:
                        _appDataContext.UserSettings.FeedbackTrigger = GetFeedbackTriggerDay(OnBoardingSetupDate);
                        break;
                    // A dismissed prompt returns only once onboarding is a week old. The
                    // feedbackDateDays >= 0 check excludes a feedback date in the future.
                    case FeedbackStatus.Dismissed when onBoardingSetupDays >= Day7Trigger && feedbackDateDays >= 0:
                        _appDataContext.UserSettings.FeedbackTrigger = GetFeedbackTriggerDay(OnBoardingSetupDate);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Save current status, date, days
        /// </summary>
        /// <param name="feedbackStatus"></param>
        public void SetFeedbackDateTrigger(FeedbackStatus feedbackStatus)
        {
            // Dismissing a prompt whose trigger is 7 or more is stored as Submitted, which moves
            // it to the long Submitted wait. Example: dismissing at trigger 1 stays Dismissed and
            // the prompt returns after day 7; dismissing at trigger 7 waits MandatoryTrigger days.
            if (feedbackStatus == FeedbackStatus.Dismissed && _appDataContext.UserSettings.FeedbackTrigger >= Day7Trigger)
                _appDataContext.UserSettings.FeedbackStatus = FeedbackStatus.Submitted;
            else
                _appDataContext.UserSettings.FeedbackStatus = feedbackStatus;

            _appDataContext.UserSettings.FeedbackDate = DateTime.UtcNow;
            // A trigger of 0 stops the constructor's subscription from showing the rating toast
            // again.
            _appDataContext.UserSettings.FeedbackTrigger = 0;
        }

        /// <summary>
        /// Takes the <paramref name="rating"/> and <paramref name="review"/>, then set to server and updates notification count.
        /// </summary>
        /// <param name="rating"></param>
        /// <param name="review"></param>
        /// <param name="trigger">2 possibilities -- <br/> 1) manual all possible combination done in the UpdateSettings settings. <br/> 2) Automated -> 1_day or 7_day</param>
        public void FeedbackSubmitted(int rating, string review, string trigger)
        {
            // Resetting to null first means watchers see a change even when the new result equals
            // the previous one, because RaiseAndSetIfChanged only notifies on a change.
            IsFeedbackReviewSubmissionSuccess = null;
            try
            {
                SetFeedbackSubmit(rating, review, trigger);
            }
            catch (Exception)
            {
                // Any exception ends as false and is not rethrown.
                IsFeedbackReviewSubmissionSuccess = false;
            }
            finally
            {
                // For the automated flow this records Submitted even if sending failed, because
                // SetFeedbackSubmit only reaches its own status update on success.
                if (IsAutomatedFeedbackTrigger)
                {
                    SetFeedbackDateTrigger(FeedbackStatus.Submitted);
                }
                // Runs in finally, so the rating, the automated flag and the settings template are
                // reset whether or not sending succeeded.
                ClearFeedbackValues();
            }
        }

        /// <summary>
        /// Adds contact details to the current UserFeedback event. The email is sent only when the
        /// user agreed to be contacted; otherwise an empty string is sent.
        /// </summary>
        public void PopulateAdditionalAttributes(bool isContactAble, string email)
        {
            var feedBackInfo = this.GetStartEventInfo(MetricsEvent.UserFeedback);
            feedBackInfo.AddProperty(MetricsEventProperties.CONTACTABLE, isContactAble);
            feedBackInfo.AddProperty(MetricsEventProperties.EMAIL, isContactAble ? email : string.Empty);
        }

        public void SubmitFeedback()
        {
            this.CreateStartEventInfo(MetricsEvent.UserFeedback);
            // The trigger label is built before SetFeedbackSubmit resets the trigger to 0, so it
            // keeps the current day, for example "7_day".
            FeedbackSubmitted(Ratings, string.Empty, $"{ReportingFeedbackDays}_day");
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.RateYouExperience);
            _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.FeedbackAcknowledgement);
            SetFeedbackDateTrigger(FeedbackStatus.Submitted);
        }

        public void CancelFeedback()
        {
            this.CreateStartEventInfo(MetricsEvent.UserFeedback);
            // Ends the event as a dismissal with rating 0. The trigger label is read before
            // SetFeedbackDateTrigger clears the trigger.
            this.GetStartEventInfo(MetricsEvent.UserFeedback).EndWithDismiss(
            (MetricsEventProperties.FEEDBACK_TRIGGER, $"{ReportingFeedbackDays}_day"),
            (MetricsEventProperties.DEVICE_ADDED, _appDataContext.UserSettings.OnBoardingStatus.IsDeviceAdded()),
            (MetricsEventProperties.FEEDBACK_RATING, 0));
            SetFeedbackDateTrigger(FeedbackStatus.Dismissed);
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.RateYouExperience);
        }

        /// <summary>
        /// Only keeps the rating and opens the Help page in Settings; the submission itself happens
        /// later through FeedbackSubmitted.
        /// </summary>
        public void ShareRatings(int ratings)
        {
            IsAutomatedFeedbackTrigger = true;
            Ratings = ratings;
            _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.Help;
            _toolbarManager.CloseToolbar();
            _windowViewManager.DisplayConductorViewFor<SettingsViewModel, HelpViewModel>();
        }

        public void DismissAcknowledgement()
        {
            _appDataContext.ClientStatus.SysTrayNotifications.Dismiss(SysTrayToastNotification.FeedbackAcknowledgement);
        }


        private void SetFeedbackSubmit(int rating, string review, string trigger)
        {
            // If ending the event throws, the success flag and Submitted status below are skipped,
            // and FeedbackSubmitted reports false instead.
            this.GetStartEventInfo(MetricsEvent.UserFeedback).End(
            (MetricsEventProperties.FEEDBACK_RATING, rating),
            (MetricsEventProperties.FEEDBACK_REVIEW, review),
            (MetricsEventProperties.FEEDBACK_TRIGGER, trigger),
            (MetricsEventProperties.DEVICE_ADDED, _appDataContext.UserSettings.OnBoardingStatus.IsDeviceAdded()));
            IsFeedbackReviewSubmissionSuccess = true;
            SetFeedbackDateTrigger(FeedbackStatus.Submitted);

        }

        /// <summary>
        /// Puts back the values ShareRatings set, so a later manual submission is not treated as
        /// automated.
        /// </summary>
        private void ClearFeedbackValues()
        {
            Ratings = 0;
            IsAutomatedFeedbackTrigger = false;
            _appDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.None;
        }
    }
}
