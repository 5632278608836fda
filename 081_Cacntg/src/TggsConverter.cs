/*
 * A binding converter whose Convert returns true whatever the source value, while ConvertBack
 * passes the target value through unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace Cacntg
{
    class TggsConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        { 
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value ;

        }
    }
}
