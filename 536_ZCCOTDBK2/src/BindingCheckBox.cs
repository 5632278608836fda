/*
 * One-way converter that turns any bound value into a boolean. It gives true only when the value
 * is neither null nor DependencyProperty.UnsetValue and its trimmed text is non-empty. Converting
 * back always returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace ZCCOTDBK2
{
    class BindingCheckBox: IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value != null && value != DependencyProperty.UnsetValue)
                if (!string.IsNullOrEmpty(value.ToString().Trim()))
                    return true;
            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
