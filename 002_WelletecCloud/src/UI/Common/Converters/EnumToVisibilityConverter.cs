/*
 * Shows an element when the name of a bound enum value equals the converter parameter, ignoring
 * case; Invert flips the match.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class EnumToVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, non-enum values and a non-string parameter all return UnsetValue, which leaves
            // the binding to its fallback.
            var visibility = (object)DependencyProperty.UnsetValue;

            if (value != null && value.GetType().IsEnum)
            {
                var parameterString = parameter as string;

                if (parameterString != null)
                {
                    // Enum.GetName returns null for a value with no named member, so such values
                    // never match. The variable holds this bool first and the Visibility
                    // afterwards.
                    visibility = (string.Equals(System.Enum.GetName(value.GetType(), value), parameterString, StringComparison.InvariantCultureIgnoreCase));

                    if (Invert)
                    {
                        visibility = !(bool)visibility;
                    }

                    visibility = (bool)visibility ? Visibility.Visible : Visibility.Collapsed; ;
                }
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
