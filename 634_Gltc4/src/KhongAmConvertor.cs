/*
 * Converts a decimal flag for binding: exactly 1 gives true, any other value gives false.
 * Converting back, true becomes 1 and false becomes 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Gltc4
{
    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal deciValue = (decimal)value;
            return deciValue==1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0; 
        } 
    }
}
