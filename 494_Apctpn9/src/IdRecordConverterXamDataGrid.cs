/*
 * Turns a zero-based int index into a one-based number by adding 1; a non-int value makes the cast
 * throw, and ConvertBack returns the value unchanged.
 */
using System;

namespace Apctpn9
{
    public class IdRecordConverterXamDataGrid : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (((int)value) + 1); //da cdaccs bi chi so tu 0
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
