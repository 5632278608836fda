/*
 * Always returns the same fixed format string, whatever the input value, target type, parameter or
 * culture; converting back is not supported and throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Arsd0
{
    class FormatToMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = "{double:-6.5}";
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
