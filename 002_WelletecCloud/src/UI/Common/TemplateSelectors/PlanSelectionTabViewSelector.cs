using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.UI.Common.TemplateSelectors
{
    public class PlanSelectionTabViewSelector : DataTemplateSelector
    {
        public DataTemplate AllPlansTemplate { get; set; }
        public DataTemplate ComparePlansTemplate { get; set; }

        /// <summary>
        /// The match is against the localized tab caption, so it follows the current UI language. A
        /// non-string item gets AllPlansTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item as string == Strings.PlanSelectionTabComparePlanText)
            {
                return ComparePlansTemplate;
            }

            return AllPlansTemplate;
        }
    }
}
