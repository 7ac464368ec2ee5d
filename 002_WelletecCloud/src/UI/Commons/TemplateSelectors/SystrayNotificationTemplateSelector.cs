/*
 * Chooses the template for a system-tray message notification from keyed resources found through
 * the container. None and the rating notification get the empty template, and each of eight other
 * listed values maps to its own resource key. Any other value, a null item, or a container that is
 * not a FrameworkElement leaves the result null. The checks form an else-if chain, so the first
 * match wins.
 */
using Welletec.Cloud.Abstractions;
using System.Windows;
using System.Windows.Controls;
using WWin = System.Windows;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class SysTrayNotificationTemplateSelector: DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate = null;
            WWin.FrameworkElement element = container as FrameworkElement;
            if (element != null && item != null)
            {
                // A non-null item that is not a SysTrayMessageNotification throws on this cast.
                var message = (SysTrayMessageNotification)item;
                // These two values return the empty template right away and skip the rest of the
                // chain.
                if (message == SysTrayMessageNotification.None || (message == SysTrayMessageNotification.RateYouExperienceNotification))
                {
                    selectedTemplate = element.FindResource("EmptyTemplate") as DataTemplate;
                    return selectedTemplate;
                }
                // Each resource key must match a resource defined in the XAML exactly, because
                // FindResource throws when a key is missing.
                if (message.Equals(SysTrayMessageNotification.LargeFileTransferNotification))
                {
                    selectedTemplate = element.FindResource("LargeFileNotificationTemplate") as DataTemplate;
                }
                else
                if (message.Equals(SysTrayMessageNotification.RestoreErrorNotification))
                {
                    selectedTemplate = element.FindResource("RestoreErrorTemplate") as DataTemplate;
                }
                else
                 if (message.Equals(SysTrayMessageNotification.RestoreNoDiskSpaceNotification))
                {
                    selectedTemplate = element.FindResource("RestoreNoDiskSpaceTemplate") as DataTemplate;
                }
                else
                  if (message.Equals(SysTrayMessageNotification.RestoreSucessNotification))
                {
                    selectedTemplate = element.FindResource("RestoreSucessTemplate") as DataTemplate;
                }
                else
                if (message.Equals(SysTrayMessageNotification.ShowInitialBackupNotification))
                {
                    selectedTemplate = element.FindResource("ShowInitialBackupNotificationTemplate") as DataTemplate;
                }
                else
                   if (message.Equals(SysTrayMessageNotification.FeedbackAcknowledgeNotification))
                {
                    selectedTemplate = element.FindResource("FeedbackAcknowledgement") as DataTemplate;
                }
                else
                    if (message.Equals(SysTrayMessageNotification.UpdateCompleteNotification))
                {
                    selectedTemplate = element.FindResource("UpdateCompleteTemplate") as DataTemplate;
                }
                else
                    if (message.Equals(SysTrayMessageNotification.UpdateFailedNotification))
                {
                    selectedTemplate = element.FindResource("UpdateFailedTemplate") as DataTemplate;
                }

            }
            // Values not checked above reach this point with null, which differs from the empty
            // template given to None.
            return selectedTemplate;
        }
    }    
}
