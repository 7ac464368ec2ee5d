/*
 * Chooses the template for a system-tray toast notification by comparing the enum value against a
 * series of cases and looking up the matching keyed resources from the container. Once the inputs
 * are valid, it starts from the empty template, so unmatched values still get a template instead
 * of null. For CloudIsFull it reads an IsOwner value from the notification to pick the owner or
 * member variant. A null item, or a container that is not a FrameworkElement, returns null.
 */
using Welletec.Cloud.Abstractions;
using System.Windows;
using System.Windows.Controls;
using WWin = System.Windows;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class SysTrayToastNotificationTemplateSelector: DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate = null;
            WWin.FrameworkElement element = container as FrameworkElement;
            if (element != null && item != null)
            {
                // This is the result for any non-null message that matches none of the checks
                // below.
                selectedTemplate = element.FindResource("EmptyTemplate") as DataTemplate;
                // A non-null item that is not a SysTrayToastNotification throws on this cast.
                var message = (SysTrayToastNotification)item;
                if (message == SysTrayToastNotification.CloudIsFull)
                {
                    // Owners and members get different cloud-full templates, chosen by the IsOwner
                    // value read from the message as a Notification.
                    if (((Notification)message).GetProperty<bool>("IsOwner", true))
                    {
                        selectedTemplate = element.FindResource("CloudIsFullForOwnerTemplate") as DataTemplate;
                    }
                    else
                    {
                        selectedTemplate = element.FindResource("CloudIsFullForMemberTemplate") as DataTemplate;
                    }
                }
                // These are separate ifs rather than else-ifs, so a later match would overwrite an
                // earlier assignment; each one tests a different value.
                if (message == SysTrayToastNotification.SyncPaused)
                {
                    selectedTemplate = element.FindResource("SyncPausedTemplate") as DataTemplate;
                }
                if (message == SysTrayToastNotification.SyncError)
                {
                    selectedTemplate = element.FindResource("SyncErrorTemplate") as DataTemplate;
                }
                if (message == SysTrayToastNotification.DailyUploadLimitBreached)
                {
                    selectedTemplate = element.FindResource("CloudDailyThresholdError") as DataTemplate;
                }
                // The daily warning, monthly warning and monthly breach share one template, while
                // the daily breach has its own template checked above.
                if (message == SysTrayToastNotification.DailyUploadLimitWarning || message == SysTrayToastNotification.MonthlyUploadLimitWarning || message == SysTrayToastNotification.MonthlyUploadLimitBreached)
                {
                    selectedTemplate = element.FindResource("UploadLimitWarning") as DataTemplate;
                }
                if (message == SysTrayToastNotification.UnArchiveError)
                {
                    selectedTemplate = element.FindResource("UnArchiveError") as DataTemplate;
                }
                if (message == SysTrayToastNotification.FileConflict)
                {
                    selectedTemplate = element.FindResource("FileConflictTemplate") as DataTemplate;
                }
            }
            return selectedTemplate;
        }
    }  
}
