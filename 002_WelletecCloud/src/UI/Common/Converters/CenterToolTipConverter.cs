/*
 * Computes a horizontal offset that centers one element on another: half the first value minus
 * half the second, floored at a fixed minimum.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class CenterToolTipConverter : IMultiValueConverter
    {
        private const double HORIZONTAL_OFFSET_VALUE = -122;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unset binding source returns NaN instead of failing the casts below.
            if (values.FirstOrDefault(v => v == DependencyProperty.UnsetValue) != null)
            {
                return double.NaN;
            }

            double actualWidth = (double)values[0];
            double height = (double)values[1];
            double offset = (actualWidth / 2) - (height / 2);

            // A width of 100 and a height of 400 give 50 - 200 = -150, which is clamped up to
            // -122.
            if (offset < HORIZONTAL_OFFSET_VALUE)
            {
                return HORIZONTAL_OFFSET_VALUE;
            }

            return offset;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
