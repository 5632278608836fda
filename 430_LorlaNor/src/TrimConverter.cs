/*
 * One-way WPF binding converter that shows values with the surrounding whitespace removed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace LorlaNor
{
    public class TrimConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and DBNull both display as empty text; any other value is converted with
            // ToString and trimmed, so "  abc " becomes "abc".
            if (value == null || value == DBNull.Value) return "";
           else  return value.ToString().Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws on every call, so the converter suits only one-way bindings.
            throw new NotSupportedException();
        }
    }
}
