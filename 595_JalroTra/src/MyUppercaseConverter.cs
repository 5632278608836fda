/*
 * Uppercases string values in both directions using the current culture. Any non-string value,
 * including null, becomes an empty string rather than passing through.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace JalroTra
{
    public class MyUppercaseConverter : IValueConverter
    {

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            String val = "";
            // Number values are not converted to text first, so a bound number comes back as "".
            if (value is String) val = ((String)value).ToUpper();
            return val;
        }

        object IValueConverter.ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            String val = "";
            if (value is String) val = ((String)value).ToUpper();
            return val;
        }

        #endregion
    }
}
