/*
 * Maps a boolean to Visible or Collapsed and back. As a markup extension, it hands XAML one static
 * instance that is created on first use and reused afterwards.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Cloud.UI.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverterEx : MarkupExtension, IValueConverter
    {
        private static BooleanToVisibilityConverterEx _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new BooleanToVisibilityConverterEx();
            }
            return _converter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool visibility = false;

            if (value is bool)
            {
                bool state = (bool)value;
                visibility = state;
            }
            // Any non-null parameter inverts the result, whatever its value. A non-bool value
            // counts as false, so null becomes Visible when a parameter is given.
            if (parameter != null)
            {
                visibility = !visibility;
            }

            return (visibility ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool visible = value is Visibility &&
                               ((Visibility)value) == Visibility.Visible;
            // Unlike Convert, the parameter here must be a bool and inverts only when true. A
            // non-bool parameter throws on the cast.
            if (parameter != null && (bool)parameter)
            {
                visible = !visible;
            }
            return visible;
        }
    }
}
