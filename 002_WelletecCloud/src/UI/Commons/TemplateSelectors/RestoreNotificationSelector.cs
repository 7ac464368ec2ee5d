/*
 * Maps a restore state to one of four templates assigned in XAML and uses the in-progress template
 * for any state it does not list. The class has no access modifier, so it is internal to its
 * assembly.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    class RestoreNotificationSelector: DataTemplateSelector
    {
        public DataTemplate Restore_InProgress { get; set; }
        public DataTemplate Restore_Completed { get; set; }
        public DataTemplate Restore_Error { get; set; }
        public DataTemplate Restore_NoSpace { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;
            // Non-null items must be boxed RestoreStates; anything else throws on this cast.
            var state = (RestoreStates)item;
            switch (state)
            {
                case RestoreStates.InProgress:
                    return Restore_InProgress;
                case RestoreStates.Completed:
                    return Restore_Completed;
                case RestoreStates.Error:
                    return Restore_Error;
                case RestoreStates.DiskNoSpace:
                    return Restore_NoSpace;
                // Any other RestoreStates value is shown with the in-progress template.
                default:
                    return Restore_InProgress;
            }
        }
    }
}
