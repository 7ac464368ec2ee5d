/*
 * Confirmation dialog for quitting the application. Its labels come from localized strings at
 * construction. Cancel closes only this dialog. Confirm sends a metrics event, closes every screen
 * and terminates the app through the app status. The event source defaults to CloudToolbar and can
 * be changed with SetMetricsEventSource before confirming.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System.IO;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
    public class QuitViewModel : ReactiveViewModel, IConfirmationViewModel, IEnableMetricsEventManager, ICannotCloseChildViewModel
    {
        private readonly AppDataContext _context;

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

        #region ViewLabels
        private string _messageViewHeaderText1;
        public string MessageViewHeaderText1 {
            get => _messageViewHeaderText1;
            set => this.RaiseAndSetIfChanged(ref _messageViewHeaderText1, value);
        }

        private string _messageViewHeaderText2;
        public string MessageViewHeaderText2 {
            get => _messageViewHeaderText2;
            set => this.RaiseAndSetIfChanged(ref _messageViewHeaderText2, value);
        }

        private string _confirmText;

        public string ConfirmText
        {
            get => _confirmText;
            set => this.RaiseAndSetIfChanged(ref _confirmText, value);
        }

        private string _cancelText;

        public string CancelText
        {
            get => _cancelText;
            set => this.RaiseAndSetIfChanged(ref _cancelText, value);
        }
        #endregion

        /// <summary>
        /// Names where the quit was started from in the metrics event; it stays CloudToolbar unless
        /// SetMetricsEventSource is called.
        /// </summary>
        private MetricsEvent _metricsEventSource = MetricsEvent.CloudToolbar;

        public QuitViewModel(AppDataContext appDataContext)
        {
            _context = appDataContext;
            // Cancel only closes this dialog; the application keeps running.
            CancelCommand = ReactiveCommand.CreateFromTask(() => TryCloseAsync());
            ConfirmCommand = ReactiveCommand.Create(QuitCommandImpl);
            MessageViewHeaderText1 = Strings.QuitMessageViewHeaderText1;
            MessageViewHeaderText2 = Strings.QuitMessageViewHeaderText2;
            CancelText = Strings.QuitSignOutCancelText;
            ConfirmText = Strings.QuitText;
        }

        public void SetMetricsEventSource(MetricsEvent metricsEventSource)
        {
            _metricsEventSource = metricsEventSource;
        }

        private void QuitCommandImpl()
        {
            // The metrics event is created before the screens close and the app terminates, so the
            // selection is recorded first.
            this.CreateSingleEventInfo(_metricsEventSource, (MetricsEventProperties.SELECTION, Constants.QUIT));
            CloseAllScreens();
            // Termination comes last, after all screens have been closed.
            _context.AppStatus.Terminate();
        }
    }
}
