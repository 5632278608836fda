/*
 * WPF value converters for binding: bool negation, 1/0 to checkbox state, null-tolerant inversion,
 * and a shift between zero-based and one-based numbers.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalnoLio
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws when the value is null or not a bool; BoolInverter below accepts
            // null.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    public class CheckBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only when the text parses to exactly 1; null, "2" or "abc" all give false.
            int number = 0;
            int.TryParse(value == null ? null : value.ToString(), out number);
            return number == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes back 1 or 0, and bool.Parse throws on text other than true/false.
            return bool.Parse(value.ToString()) ? 1 : 0;
        }
    }

    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and DBNull map to true in both directions.
            if (value == null || value == DBNull.Value) return true;
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DBNull.Value) return true;
            return !(bool)value;
        }
    }

    public class SttConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Adds one to what Sys.Data.ToInt yields, so a zero-based 0 shows as 1.
            int number = Sys.Data.ToInt(value) + 1;
            return number;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number = Sys.Data.ToInt(value) - 1;
            // Clamped so that a displayed 0 or less never writes back a negative number.
            if (number < 0) number = 0;
            return number;
        }
    }
}
