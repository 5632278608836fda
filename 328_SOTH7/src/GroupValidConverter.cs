/*
 * Builds a comma-separated list of which codes among "1", "2" and "3" are not in use by two bound
 * values. The list always starts with "0". For example, values "1" and "3" give "0,2".
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SOTH7
{
    public class GroupValidConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
   
            var all = new[] {"1", "2", "3"};
            var result = "";

            // Expects at least two values. If either is unset or null, no codes are appended and
            // the result is just "0".
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                if (values[0] != null && values[1] != null)
                {
                    // Except also removes duplicates. Equal inputs such as "2" and "2" give
                    // "0,1,3".
                    var nonactive = all.Except(new[] { values[0].ToString(), values[1].ToString() });
                    foreach (var s in nonactive)
                    {
                        result = result + ',' + s;
                    }
                }
            }
           result ="0"+result;
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
