using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Common.TemplateSelectors
{
    class PlanFeatureListTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The "True"/"False" plan texts are drawn as images and everything else as text. A null
        /// item or null PlanText gets the text template. FindResource throws if the key cannot be
        /// resolved from the container.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate custTemp;

            var feaVm = item as FeatureDetails;
            var PlanText = feaVm?.PlanText;
            
            if (PlanText == "True" || PlanText == "False")
            {
                custTemp = ((FrameworkElement)container).FindResource("FeatureAsImage") as DataTemplate;
            }
            else
            {
                custTemp = ((FrameworkElement)container).FindResource("FeatureAsText") as DataTemplate;
            }
            return custTemp;
        }
    }
}
