using ReactiveUI;
using Welletec.Cloud.Abstractions;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    /// <summary>
    /// Serves as a base ViewModel for all ViewModels of the toolbar mode notifications. 
    /// </summary>
    public class BaseNotificationViewModel : BaseViewModel, INotificationViewModel
    {
        public CommandItem? DismissCommand { get; private set; } = null;

        public SysTrayToastNotification Notification { get; set; }

        public BaseNotificationViewModel()
        {
        }

        public virtual void OnNotification(SysTrayToastNotification notification)
        {
            Notification = notification;
        }

        /// <summary>
        /// This runs whenever the toolbar is activated.
        /// </summary>
        protected override void OnActivated(CompositeDisposable disposables)
        {
            // The command is created again on every activation and stays null until the first one.
            DismissCommand = new CommandItem("Dismiss", "Dismiss", OnDismiss);
        }

        /// <summary>
        /// Occurs when the user has pressed the dismiss button.
        /// </summary>
        protected virtual void OnDismiss()
        {
        }
    }
}
