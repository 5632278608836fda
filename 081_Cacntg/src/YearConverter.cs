/*
 * A binding converter that shows a stored int plus one, e.g. 5 as 6. On the way back it subtracts
 * one from any text that parses as an int and returns other input unchanged.
 */
using System;
using System.Windows.Data;

namespace Cacntg
{
    [ValueConversion(typeof(int), typeof(int))]
    class YearConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {

            int nNam;

            if (int.TryParse(value.ToString(), out nNam))

                return (int)nNam - 1;
            else

                return value;

        }
    }
}
