using System;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{ 
    public class BacktrackSelectedDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var historyItem = ((string)value);

            if (string.IsNullOrEmpty(historyItem))
            {
                return string.Empty;
            }

            string convertedValue = string.Empty;

            // The parameter is required; a null parameter throws NullReferenceException on
            // ToString.
            switch (parameter.ToString().ToLower())
            {
                case "selecteddate":
                    // Splits at the last comma, so "a,b,c" gives "a,b" here and "c" for
                    // modifiedfiles. A value without a comma makes Substring(0, -1) throw.
                    convertedValue = historyItem.Substring(0, historyItem.LastIndexOf(','));
                    break;
                case "modifiedfiles":
                    convertedValue = historyItem.Substring(historyItem.LastIndexOf(',') + 1);
                    break;
                case "backtracknumberofdays":
                    // Takes the second space-separated word; a value with fewer than two words
                    // throws IndexOutOfRangeException.
                    convertedValue = historyItem.Split(' ')[1];
                    break;
                case "backtracknumberofdayslabel":
                    convertedValue = FetchNumberOfDaysLabel(historyItem);
                    break;
                default:
                    convertedValue = string.Empty;
                    break;
            }

            return convertedValue;
        }

        /// <summary>
        /// Converts a history item into the label corresponding to the number of days (1 week/2 week/4 week/6 week)
        /// This method replicates the exact number of days from the item provided as the value returned has to match one of the records in the radio buttons
        /// </summary>
        private string FetchNumberOfDaysLabel(string selectedDate)
        {
            // Uses the third space-separated word, uppercases its first letter and drops its last
            // character, so "weeks" becomes "Week". A word of one character makes the Substring
            // length negative and throws.
            string numberOfWeeks = selectedDate.Split(' ')[2];

            //Convert the first letter to uppercase
            string convertedString = char.ToUpper(numberOfWeeks[0]) + numberOfWeeks.Substring(1, numberOfWeeks.Length - 2);

            return convertedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
