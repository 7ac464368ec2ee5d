using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.SharedModel;

namespace Welletec.Cloud.UI.Common.TemplateSelectors
{
    public class PriceInfoTemplateSelector: DataTemplateSelector
    {
        public DataTemplate IncludedTextTemplate { get; set; }
        public DataTemplate PlanPriceTemplate { get; set; }

        /// <summary>
        /// The price is compared case-insensitively with the localized "included" text by
        /// upper-casing both sides. A null item or price gets PlanPriceTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as StoragePlan)?.Price?.ToUpper() == Strings.PlanSelectionIncludedText.ToUpper())
            {
                return IncludedTextTemplate;
            }

            return PlanPriceTemplate;
        }
    }
}
