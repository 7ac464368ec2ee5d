/*
 * Picks one of two XAML-assigned templates for a backtrack status: the success template for
 * BacktrackStatus.Success and the failure template for every other status value.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class BacktrackNotificationTemplateSelector: DataTemplateSelector
    {
        public DataTemplate BacktrackSuccess { get; set; }
        public DataTemplate BacktrackFailed { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item gets no template, and any non-null item must be a boxed BacktrackStatus
            // or the cast below throws InvalidCastException.
            if (item == null) return null;
            var state = (BacktrackStatus)item;
            return state.Equals(BacktrackStatus.Success) ? BacktrackSuccess : BacktrackFailed;
        }
    }
}
