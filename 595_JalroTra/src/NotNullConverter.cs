/*
 * Binding converter that maps a non-empty string to true, and anything else, including null and
 * non-string values, to false; ConvertBack returns the opposite test.
 */
using System;
using System.Windows.Data;

namespace JalroTra
{
    public class NotNullConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }
    }
}
