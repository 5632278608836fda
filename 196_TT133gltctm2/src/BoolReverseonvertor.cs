/*
 * WPF binding converter that negates a bool in both directions, so a control can show the opposite
 * of a bound flag.
 */
using System;
using System.Windows.Data;

namespace TT133gltctm2
{
    [ValueConversion(typeof(bool), typeof(bool))]
    class BoolReverseonvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is DBNull)
                return false;
            bool data = (bool)value;
            return !data;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or DBNull target gives true here, while Convert gives false for the same
            // input.
            if (value == null || value is DBNull)
                return true;
            bool data = (bool)value;
            return !data;
        }
    }
}
