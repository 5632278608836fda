/*
 * A binding converter that ignores its input and returns one fixed mask string. Converting back
 * always throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Smusernk
{
    class FormatToMaskConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value, target type, parameter and culture play no part in the result.
            string str1 = "{double:-6.5}";
            return str1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
