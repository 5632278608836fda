/*
 * WPF binding converter between a decimal flag column and a bool. Only a value of exactly 1 reads
 * as true, DBNull reads as false, and a bool is written back as the int 1 or 0.
 */
using System;
using System.Windows.Data;

namespace TT133gltctm2
{
    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DBNull)
                return false;
            decimal data = (decimal)value;
            return data == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }
    }
}
