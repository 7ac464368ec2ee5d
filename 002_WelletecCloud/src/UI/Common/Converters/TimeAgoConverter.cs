/*
 * Renders a DateTime as relative text, such as "3 hours ago", using Humanizer, in the binding's
 * culture when one is supplied.
 */
using Humanizer;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class TimeAgoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DateTime val;
                // Anything other than a DateTime, including null, is shown as a message naming its
                // type instead of throwing.
                if (value is DateTime time)
                {
                    val = time;
                }
                else
                    return $"Unexpected value of type {value?.GetType()}";


                if (culture != null)
                {
                    // The false argument tells Humanizer the value is not UTC, so it is compared
                    // with local time.
                    return val.Humanize(false, culture: culture);
                }
                else
                {
                    return val.Humanize(false);
                }
            }
            catch (Exception e)
            {
                // Errors are shown as display text rather than breaking the binding.
                return e.Message;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
