/*
 * Chooses per-item styling for a list of backtrack selections in a multi-binding: a border
 * thickness when the parameter is "border", otherwise the visibility of an element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Welletec.Cloud.UI.ViewModels;
using Serilog;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class BacktrackElementVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var history = (List<Helpers.BacktrackSelectionViewHelper>)values[1];
                var currentindex = history.IndexOf(values[0] as Helpers.BacktrackSelectionViewHelper);

                //Get the index of the last item that requires activity log check
                var indexOfLastHelperThatRequiresLogValidation = history.FindLastIndex(x => x.IsActivityRequired == true);

                // With three items, index 2 gets Thickness(1) and the others lose their right
                // edge. If only index 1 has IsActivityRequired, only that item is Visible, and
                // only while values[2] is false. A bad cast, too few values or a null parameter
                // ends in the catch, which returns null.
                return parameter.ToString().ToLower() == "border" ? (currentindex == history.Count - 1 ? new Thickness(1) : new Thickness(1, 1, 0, 1)) :
                (currentindex == indexOfLastHelperThatRequiresLogValidation && !(bool)values[2] ? Visibility.Visible : Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
