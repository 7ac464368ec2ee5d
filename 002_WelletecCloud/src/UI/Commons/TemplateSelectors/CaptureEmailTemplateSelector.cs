/*
 * Chooses between the owner and the regular email-capture templates by looking them up as
 * resources from the container, based on the view model's nickname visibility flag.
 */
using Welletec.Cloud.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class CaptureEmailTemplateSelector: DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var message = (CaptureEmailViewModel)item;
            // A null item casts to null without error and fails this check, so it gets the regular
            // template; a non-null item of another type throws on the cast above.
            if (item != null && message.IsNickNameVisible == true)
            {
                return ((FrameworkElement)container).FindResource("OwnerCaptureEmailTemplate") as DataTemplate; ;
            }
            // FindResource searches upward from the container and throws if no resource has this
            // key.
            return ((FrameworkElement)container).FindResource("CaptureEmailTemplate") as DataTemplate;
        }
    }
}
