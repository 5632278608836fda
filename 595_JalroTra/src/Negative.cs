/*
 * Provides WPF value converters for negating a bool, for showing integer 0/1 fields as checkboxes,
 * and for inverting booleans that may be null or DBNull.
 */
using Infragistics.Windows.Editors;
using System;
using System.Globalization;
using System.Windows.Data;
namespace JalroTra
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Casts directly, so the value must be a bool; the same negation serves both
            // directions.
            return (!(bool)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return (!(bool)value);
        }
    }

    // item Boolean -0 , 1--> Boolean True, False
    public class CheckBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intValue = 0;
            // Null or non-integer text parses as 0. Only 1 gives true, so 2 or -1 also give false.
            int.TryParse(value == null ? null : value.ToString(), out intValue);
            return (intValue == 1) ? true : false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses the value's text, so true becomes 1 and false becomes 0.
            return (bool.Parse(value.ToString()) == true) ? 1 : 0;
        }
    }

    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing values count as false and so invert to true, in both directions.
            if (value == null || value == System.DBNull.Value) return true;
            return !((bool)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == System.DBNull.Value) return true;
            return !((bool)value);
        }
    }
}
