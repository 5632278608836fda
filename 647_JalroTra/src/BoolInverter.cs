/*
 * Converters for WPF bindings: CheckBoxConverter maps an integer-like value to a checkbox state
 * and back, and BoolInverter negates a boolean in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalroTra
{
    public class CheckBoxConverter : IValueConverter
    {
        # region IValueConverter Members

        public object Convert(object value, System.Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            int status = 0;
            // Null or unparsable input leaves status at 0, so "1" gives true while null, "abc" or
            // "2" give false.
            int.TryParse(value == null ? null : value.ToString(), out status);

            return (status == 1 ? true : false);
        }
        public object ConvertBack(object value, System.Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            bool status = bool.Parse(value.ToString());

            // The checked state is written back as 1 or 0.
            return (status ? 1 : 0);
        }

        # endregion
    }
    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or database-null value becomes true in both directions, as if it were false
            // before negation.
            if (value == null || value == DBNull.Value)
                return true;

            return !((bool)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value == DBNull.Value)
                return true;
            
            return !((bool)value);
        }
    }
}
