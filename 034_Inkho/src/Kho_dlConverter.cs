/*
 * WPF converter that returns the negation of a boolean parsed from the value's text. bool.TryParse
 * yields false on text it cannot parse, so "abc" converts to true. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Inkho
{
    class Kho_dlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool b = true;
            bool.TryParse(value.ToString(), out b);
            return !b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
