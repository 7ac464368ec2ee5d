/*
 * Negates booleans in both binding directions through one shared helper, so a two-way binding
 * round-trips the value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvert(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvert(value, targetType);
        }

        private static object InternalConvert(object value, Type targetType)
        {
            // Both bool and bool? targets are accepted, and any other target throws. Non-bool
            // values, null included, pass through unchanged.
            if (targetType != typeof(bool) && targetType != typeof(bool?))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            if (value is bool)
            {
                bool bool_value = (bool)value;
                value = !bool_value;
            }

            return value;
        }
    }
}
