/*
 * Acts as a binding converter that ignores its value, parameter and culture and returns the same
 * fixed mask string every time. Converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace INSD0
{
    class FormatToMaskConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String mask = "{double:-6.5}";

            return mask;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
