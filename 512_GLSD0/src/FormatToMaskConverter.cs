/*
 * A WPF value converter that ignores the bound value, target type, parameter and culture, and
 * always returns one constant mask string. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GLSD0
{
    class FormatToMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string formatString = "{double:-6.5}";
            return formatString;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
