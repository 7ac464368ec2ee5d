/*
 * Toolbar notification with no data or commands of its own; when dismissed, it only removes itself
 * from the client's tray notification list.
 */
namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    using System.Reactive.Disposables;
    using UI.Models;
    using Abstractions;

    public class FiosUserChangedPlanViewModel : BaseNotificationViewModel
    {
        public FiosUserChangedPlanViewModel(ClientStatus clientStatus)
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
            // This uses Remove, whereas the storage-tab error notification uses Dismiss.
            _clientStatus.SysTrayNotifications.Remove(Notification);
        }
        private readonly ClientStatus _clientStatus;
    }
}
