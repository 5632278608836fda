/*
 * Turns a bound value into a boolean for WPF bindings. It gives true when the value is null,
 * DBNull, or text that is empty after trimming, and false for anything else; converting back is
 * not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace JalroTra
{
    class AutoCompleteTooltip : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset dependency property gives false.
            if (value != DependencyProperty.UnsetValue)
            {
                if (value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString().Trim())) { return true; }
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
