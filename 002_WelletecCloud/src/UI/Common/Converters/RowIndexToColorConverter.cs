/*
 * Colors a user row by that user's position in a bound DynamicData source list. Positions 0
 * through 4 use the same keys as the Multiple partition of the storage bar, and every other
 * position uses DarkWhite.
 */
using Welletec.Cloud.Abstractions.UserManagement;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class RowIndexToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[1] must be a SourceList of User or the cast throws. A values[0] that is not a
            // User becomes null for the lookup.
            int index = ((DynamicData.SourceList<Welletec.Cloud.Abstractions.UserManagement.User>)values[1]).Items.IndexOf(values[0] as User);

            FrameworkElement fe = new FrameworkElement();

            string resourceKey = "StorageBarBlue";


            switch (index)
            {
                case 0: resourceKey = "CustomBlue";
                    break;
                case 1: resourceKey = "StorageBarBlue";
                    break;
                case 2: resourceKey = "StorageBarDarkPink";
                    break;
                case 3: resourceKey = "StorageBarLightPink";
                    break;
                case 4: resourceKey = "Green";
                    break;
                // This case covers any position past 4 and any negative result from the lookup.
                default: resourceKey = "DarkWhite";
                    break;
            }

            // A new parentless element resolves the key from application resources, and a missing
            // key throws.
            return fe.FindResource(resourceKey) as SolidColorBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
