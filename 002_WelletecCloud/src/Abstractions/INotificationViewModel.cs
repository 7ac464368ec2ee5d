namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A toolbar view that shows one notification.
    /// </summary>
    public interface INotificationViewModel
    {
        void OnNotification(SysTrayToastNotification notification);
    }
}
