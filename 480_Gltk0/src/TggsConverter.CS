using System;
using System.Globalization;
using System.Windows.Data;

namespace Gltk0
{
    class TggsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value != null && value.ToString() != "") && (value.ToString() != StartUp.M_Ma_nt0))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
