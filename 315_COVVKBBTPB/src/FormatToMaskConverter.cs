/*
 * WPF value converter whose Convert ignores the value, parameter and culture and always returns
 * the same fixed mask string. ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace COVVKBBTPB
{
    class FormatToMaskConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _spinButtonSetting = "{double:-6.5}";
            return _spinButtonSetting;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
