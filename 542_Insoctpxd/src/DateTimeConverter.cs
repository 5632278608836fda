/*
 * WPF value converter that shows a bound value as a day-month-year date string, and an empty
 * string for null, unset or blank values. Conversion back is not supported.
 */
using System;
using System.Windows.Data;

namespace Insoctpxd
{
    public class DateTimeConverter:IValueConverter
    {
        public object Convert(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
        {
            if (value!=null && value!=System.Windows.DependencyProperty.UnsetValue)
            {
                if (!string.IsNullOrEmpty(value.ToString().Trim()))
                {
                    // The format applies to values that implement IFormattable, such as DateTime.
                    return string.Format("{0:dd-MM-yyyy}", value);
                }
            }
            return "";

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
