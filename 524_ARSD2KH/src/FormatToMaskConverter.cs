/*
 * Binding converter that ignores its value, target type, parameter and culture, and returns one
 * fixed mask string for every element. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ARSD2KH
{
    /// <summary>
    /// FormatToMaskConverter
    /// </summary>
    class FormatToMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "{double:-6.5}";
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
