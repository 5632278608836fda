/*
 * A WPF value converter that ignores its input and always returns the same mask string. Converting
 * back is not supported and throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;


namespace COVVGDSD1
{
    class FormatToMaskConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tmp = "{double:-6.5}";
            return tmp;
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
