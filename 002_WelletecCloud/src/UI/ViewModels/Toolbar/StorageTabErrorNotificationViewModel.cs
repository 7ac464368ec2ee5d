/*
 * Toolbar notification for the storage-tab error that Change plan raises when the account is not
 * backed up. It holds no data, and on dismiss it calls Dismiss on the tray notifications.
 */
namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
   
	using System.Reactive.Disposables;
	using UI.Models;
	using Abstractions;

    public class StorageTabErrorNotificationViewModel : BaseNotificationViewModel
    {
        public StorageTabErrorNotificationViewModel(ClientStatus clientStatus)
        {
            _clientStatus = clientStatus;
        }
        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
        }

        public override void OnNotification(SysTrayToastNotification notification)
        {
            base.OnNotification(notification);
        }

        protected override void OnDismiss()
        {
            // The storage view model removes this notification with Remove at the start of every
            // Change plan attempt.
            _clientStatus.SysTrayNotifications.Dismiss(Notification);
        }
        private readonly ClientStatus _clientStatus;
    }
}
