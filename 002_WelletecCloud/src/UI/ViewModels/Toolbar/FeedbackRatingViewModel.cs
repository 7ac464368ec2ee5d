/*
 * Presents a feedback rating prompt in the toolbar, followed by an acknowledgement. On activation
 * it mirrors the feedback provider's rating into Ratings on the main thread and builds four
 * commands; Submit is enabled only for a rating above zero. Submitting writes the rating back to
 * the provider, submits it and switches to the acknowledgement. Dismissing shares the current
 * rating without submitting. Cancel and dismiss-acknowledgement forward straight to the provider.
 */
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.CrossCutting;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class FeedbackRatingViewModel : BaseNotificationViewModel
    {
        private readonly FeedbackProvider _feedBackProvider;
        private int _ratings;
        private bool _showAcknowledgement;

        public int Ratings
        {
            get { return _ratings; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ratings, value);
            }
        }

        public bool ShowAcknowledgement
        {
            get { return _showAcknowledgement; }
            set
            {
                this.RaiseAndSetIfChanged(ref _showAcknowledgement, value);
            }
        }

        public CommandItem SubmitFeedback { get; private set; }

        public CommandItem DismissFeedback { get; private set; }

        public CommandItem CancelFeedback { get; private set; }

        public CommandItem DismissAcknowledgement { get; private set; }

        public FeedbackRatingViewModel(FeedbackProvider feedbackProvider)
        {
            _feedBackProvider = feedbackProvider;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated FeedbackRatingViewModel");
            base.OnActivated(disposables);

            // Rating changes flow from the provider into Ratings. Edits to Ratings flow back only
            // through submit or dismiss.
            this.WhenAnyValue(x => x._feedBackProvider.Ratings)
                .DistinctUntilChanged()
                .ObserveOnMainScheduler()
                .Subscribe(rating => Ratings = rating)
                .DisposeWith(disposables);

            // A Ratings of 0 disables Submit, and any value from 1 upward enables it.
            var submitFeedbackCanExecute = this.WhenAny(x => x.Ratings, ratings => ratings.Value > 0).ObserveOn(RxApp.MainThreadScheduler);

            SubmitFeedback = new CommandItem("Submit", "Submit", OnSubmit, submitFeedbackCanExecute, disposables);

            // This command runs the OnDismiss override below, which shares the rating with the
            // provider.
            DismissFeedback = new CommandItem("Dismiss", "Dismiss", OnDismiss, disposables);

            CancelFeedback = new CommandItem("Cancel", "Cancel", OnCancel, disposables);

            DismissAcknowledgement = new CommandItem("DismissAcknowledgement", "DismissAcknowledgement", OnDismissAcknowledgement, disposables);
        }

        public override void OnNotification(SysTrayToastNotification notification)
        {
            // Unlike the other notifications here, the base handler is not called. Any
            // notification other than FeedbackAcknowledgement hides the acknowledgement.
            ShowAcknowledgement = notification == SysTrayToastNotification.FeedbackAcknowledgement;
        }

        private void OnSubmit()
        {
            // The rating is copied to the provider first, so the provider holds the latest value
            // when SubmitFeedback runs.
            _feedBackProvider.Ratings = this.Ratings;
            _feedBackProvider.SubmitFeedback();
            // Switches the view to the acknowledgement straight away, without waiting for a
            // notification.
            ShowAcknowledgement = true;
        }

        protected override void OnDismiss()
        {
            _feedBackProvider.ShareRatings(this.Ratings);
        }

        private void OnCancel()
        {
            _feedBackProvider.CancelFeedback();
        }

        private void OnDismissAcknowledgement()
        {
            _feedBackProvider.DismissAcknowledgement();
        }
    }
}
