/*
 * Picks the tooltip icon style for a plan from the client status, the plan and three candidate
 * styles. It shows a warning when used space exceeds the plan's quota, a close icon when the plan
 * cannot be subscribed to, and a tick otherwise.
 */
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class PlanSelectionToolTipImageStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The quota check comes first, so a plan that is both too small and not subscribable
            // shows the warning. With a null status the check is skipped, and a null plan always
            // gets the tick.
            var clientStatus = values[0] as ClientStatus;
            var storagePlan = values[1] as IStoragePlan;
            var closeStyle = values[2] as Style;
            var warningIconStyle = values[3] as Style;
            var tickStyle = values[4] as Style;

            // Decide if plan selection matches with current used space.
            // For example, if current used space exceeds 2TB,
            // don't choose a plan with 100MB space

            if (clientStatus != null && storagePlan != null && clientStatus.UserInfo.TotalUsedSpace > storagePlan.Quota)
                return warningIconStyle;
            else if (storagePlan != null && !storagePlan.CanSubscribe)
                return closeStyle;
            else return tickStyle;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
