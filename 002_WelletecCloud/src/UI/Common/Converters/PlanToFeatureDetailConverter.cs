/*
 * Filters a feature list down to the entries whose plan code equals the bound plan string. It
 * returns null unless the first value is a string and the second a FeatureDetails sequence.
 */
using Welletec.Cloud.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class PlanToFeatureDetailConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is string plan && values[1] is IEnumerable<FeatureDetails> features)
            {
                // The result is a deferred query, so it is re-evaluated against the source each
                // time the view enumerates it.
                return features?
                    .Where(d => d.PlanCode == plan);
            }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
