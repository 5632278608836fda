/*
 * Multi-value converter that returns false when either of the first two bound values parses to a
 * decimal above zero, and true otherwise. It also returns true while either binding is still
 * unset. Example: "0" and "150.5" give false; "0" and "-3" give true. Converting back is not
 * supported.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#endregion

namespace COHDMSD0.Converter
{
    internal class NumericFocusConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return true;
            // Values are parsed from their text, so each bound value must format as a decimal or
            // Parse throws.
            decimal tien1 = decimal.Parse(values[0].ToString());
            decimal tien2 = decimal.Parse(values[1].ToString());
            if (tien1 > 0 || tien2 > 0)
                return false;

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
