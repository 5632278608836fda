/*
 * Inverts a boolean for WPF data binding in both directions. Parameter, target type and culture
 * are ignored, and any non-null value must be a bool.
 */
using System;
using System.Windows.Data;

namespace Gltctm99
{
    [ValueConversion(typeof(bool), typeof(bool))]
    class BoolReverseonvertor : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or DBNull gives false here, while ConvertBack gives true for the same input.
            if (value == null || value is DBNull)
                return false;

            bool item = (bool)value;

            return !item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null || value is DBNull)
                return true;

            bool item = (bool)value;

            return !item;
        }


        #endregion
    }
}
