using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The notifications of the tray toolbar: which ones are active, and showing, dismissing or
    /// removing them.
    /// </summary>
    public interface ISysTrayNotifications
    {
        SysTrayToastNotification HighPriorityNotification { get; }

        SysTrayToastNotification ActiveMessageNotification { get; }

        SysTrayToastNotification TopActiveNotification { get; }

        bool Any(Func<SysTrayToastNotification, bool> match);

        bool HasActiveMessage(SysTrayToastNotification messageNotification);

        bool Show(SysTrayToastNotification notification);

        bool Dismiss(SysTrayToastNotification notification);

        void DismissMessage();

        bool Remove(params SysTrayToastNotification[] notifications);
    }
}
