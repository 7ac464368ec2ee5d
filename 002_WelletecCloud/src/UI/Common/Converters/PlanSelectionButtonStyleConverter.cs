/*
 * Chooses the style of a plan's selection button from six bound values. It returns the invalid
 * style when used space exceeds the current plan's quota, the current-plan style when the selected
 * plan's code matches the current one, and otherwise the selectable style.
 */
using Welletec.Cloud.Abstractions.Plans;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class PlanSelectionButtonStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedPlan = values[0] as IStoragePlan;
            var currentPlan = values[1] as IStoragePlan;
            var selectButtonStyle = values[2] as Style;
            var currentButtonStyle = values[3] as Style;
            var invalidStyle = values[4] as Style;
            var currentUsedSpace = values[5] as double?;


            // With 150 used and a quota of 100, the invalid style wins for every plan. A null
            // current plan gives a null quota, so the lifted comparison is false and the check is
            // skipped.
            if (currentUsedSpace.HasValue && currentUsedSpace > (currentPlan as IStoragePlan)?.Quota)
            {
                // if insufficient storage allocation, then disable all
                return invalidStyle;
            }
            else if (selectedPlan == null || currentPlan == null || selectedPlan.PlanCode != currentPlan.PlanCode)
            {
                return selectButtonStyle;
            }
            else
            {
                return currentButtonStyle;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
