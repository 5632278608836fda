/*
 * Multi-binding converter that returns false when both bound values are set and at least one of
 * them parses to a positive number, and true in every other case, including when either binding is
 * still unset; ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace COHDSD0.Converter
{
    class
NumericFocusConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == System.Windows.DependencyProperty.UnsetValue 
                || values[1] == System.Windows.DependencyProperty.UnsetValue)
                return true;

            // Decimal.TryParse uses the current culture; null or text that does not parse counts as 0.
            Decimal d1, d2;
            Decimal.TryParse(System.Convert.ToString(values[0]), out d1);
            Decimal.TryParse(System.Convert.ToString(values[1]), out d2);
            
            // Example: "0" and "12.5" give d1 = 0 and d2 = 12.5, so the result is false; "-3" and
            // null give -3 and 0, so the result is true.
            if (d1 > 0 || d2 > 0)
                return false;
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
