/*
 * Turns two bound values into a flag: false when either parses to a decimal above zero, true
 * otherwise, and also true while either binding is still unset. Only the forward direction is
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace COHDMSD0.Converter
{
    class NumericFocusConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return true;

            Decimal value = 0;
            Decimal father_value = 0;
            // TryParse leaves 0 on failure, so text that is not a number counts as zero: "abc"
            // with "5" gives false, "abc" with "0" gives true.
            Decimal.TryParse(values[0].ToString(), out value);
            Decimal.TryParse(values[1].ToString(), out father_value);

            if (value > 0 || father_value > 0)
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
