/*
 * WPF value converter that swaps visibility, turning Hidden into Visible and any other value,
 * Collapsed included, into Hidden, the same way in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SmOptions
{
    public class NegativeConvertor : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast is not checked, so a null or non-Visibility value throws instead of
            // converting.
            return (Visibility)value == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion
    }
}
