/*
 * Drives the toolbar notification shown when a backtrack finishes, turning the incoming toast kind
 * into a Success or Failed status that the view binds to. The two commands are built only when the
 * view model is activated, and they are tied to that activation's disposables. Try again reopens
 * the backtrack window on its in-progress view and marks the shared app data as in progress.
 * Contact support hands off to the shared help action with a backtrack-failed context. Dismissing
 * removes this notification from the client's tray list.
 */
using ReactiveUI;
using Serilog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class BacktrackNotificationViewModel : BaseNotificationViewModel
    {
        /// <summary>
        /// Null until OnActivated runs; a new instance is assigned on every activation, and the
        /// same holds for TryAgainCommand.
        /// </summary>
        public CommandItem ContactSupportCommand { get; private set; }
        public CommandItem TryAgainCommand { get; private set; }
        public string BacktrackCompleteMessageText => Strings.BacktrackToolbarCompleteHeaderText1;
        /// <summary>
        /// Backed by _notification, and raises a change only when the new value differs from the
        /// stored one.
        /// </summary>
        public BacktrackStatus BacktrackStatus
        {
            get
            {
                return _notification;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _notification, value);
            }
        }

        private BacktrackStatus _notification;
        private readonly ClientStatus _clientStatus;
        private readonly CommandItemActions _commandItemActions;
        private readonly IWindowViewManager _windowViewManager;
        private readonly AppDataContext _appDataContext;


        public BacktrackNotificationViewModel(
             ClientStatus clientStatus,
            CommandItemActions commandItemActions,
            IWindowViewManager windowViewManager,
            AppDataContext appDataContext)
        {
            _clientStatus = clientStatus;
            _commandItemActions = commandItemActions;
            _windowViewManager = windowViewManager;
            _appDataContext = appDataContext;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            ContactSupportCommand = new CommandItem("ContactSupport", "ContactSupport", OnContactSupport, disposables);
            TryAgainCommand = new CommandItem("TryAgain", "TryAgain", OnTryAgain, disposables);
        }

        protected override void OnDismiss()
        {
            _clientStatus.SysTrayNotifications.Remove(Notification);
        }

        public override void OnNotification(SysTrayToastNotification notification)
        {
            base.OnNotification(notification);
            // Any other notification kind leaves BacktrackStatus at whatever value it already had.
            if (notification == SysTrayToastNotification.BacktrackComplete)
            {
                BacktrackStatus = BacktrackStatus.Success;
            }
            else if (notification == SysTrayToastNotification.BacktrackFailed)
            {
                BacktrackStatus = BacktrackStatus.Failed;
            }
        }

        private void OnContactSupport()
        {
            // The backtrack-failed context and the ContactSupport metrics event go to the shared
            // help action.
            _commandItemActions.OnHelp(Constants.BACKTRACK_TOOLBAR_FAILED, MetricsEvent.ContactSupport);
        }

        private void OnTryAgain()
        {
            // Opens the backtrack conductor on its in-progress page, then marks the app-wide
            // status as in progress for anything watching it.
            _windowViewManager.DisplayConductorViewFor<BacktrackViewModel, BacktrackInProgressViewModel>();
            _appDataContext.BacktrackStatus = BacktrackStatusEnum.InProgress;
        }
    }
}
