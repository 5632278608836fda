/*
 * Maps a bound value to a button's visibility for one-way WPF bindings: a value that converts to
 * the short 1 shows the button, and anything else hides it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace GLBK1_2
{   /// <summary>
    /// 
    /// Convert nếu data bằng 1 thì trả về visibility
    /// 
    /// </summary>
    class ButtonChitietConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                // DBNull is checked first because Convert.ToInt16 throws on it. A null converts to
                // 0, so it gives Hidden.
                if (value != DBNull.Value && System.Convert.ToInt16(value) == 1)
                {
                    return System.Windows.Visibility.Visible;
                }
            }
            return System.Windows.Visibility.Hidden;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }
    }
}
