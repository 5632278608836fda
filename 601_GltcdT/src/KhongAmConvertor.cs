/*
 * WPF binding converter that turns a decimal into true only when it equals 1, and turns a bool
 * back into 1 or 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GltcdT
{
    [ValueConversion(typeof(decimal), typeof(bool))]
    internal class KhongAmConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws unless the value is a boxed decimal, so null throws too.
            decimal number = (decimal)value;
            return number == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
