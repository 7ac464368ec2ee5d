/*
 * Maps an update state to the completed, failed or in-progress template assigned in XAML, and uses
 * in-progress for every state except Completed and Failed.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class UpdateNotificationTemplateSelector: DataTemplateSelector
    {
        #region Properties
        public DataTemplate Update_InProgress { get; set; }
        public DataTemplate Update_Completed { get; set; }
        public DataTemplate Update_Failed { get; set; }
        #endregion

        #region Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;
            // A non-null item that is not an UpdateStates value throws on this cast.
            var state = (UpdateStates)item;
            switch (state)
            {
                case UpdateStates.Completed:
                    return Update_Completed;
                case UpdateStates.Failed:
                    return Update_Failed;
                // Covers the in-progress state and any other state value.
                default:
                    return Update_InProgress;
            }
        }
        #endregion
    }
}
