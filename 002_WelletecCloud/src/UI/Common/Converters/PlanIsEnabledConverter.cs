using Welletec.Cloud.Abstractions.Plans;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    /// <summary>
    /// Disables a plan if it is the user's current plan
    /// </summary>
    public class PlanIsEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Values are the candidate plan, the current plan and the used space as a double.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedPlan = values[0] as IStoragePlan;
            var currentPlan = values[1] as IStoragePlan;
            var currentUsedSpace = values[2] as double?;


            // When the current plan is null, the lifted comparison against a null quota is false,
            // so used space cannot disable anything. Example: 150 used against a quota of 100
            // disables every plan.
            if (currentUsedSpace.HasValue && currentUsedSpace > (currentPlan as IStoragePlan)?.Quota)
            {
                // if insufficient storage allocation, then disable all
                return false;
            }
            else
            {
                // if selected plan is same as current plan, the user should not be allowed to select this plan
                return selectedPlan == null || selectedPlan.IsEmpty || currentPlan == null || selectedPlan.PlanCode != currentPlan.PlanCode;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
