/*
 * Turns a bound value into a Visibility. The result is Visible only when the value is set, is not
 * a database null and converts to the 16-bit integer 1, so 0, 2, unset or DBNull all give Hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorlaNor.SM.FormBrowseDynamic
{
    class ButtonChitietConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {

                if (value != DBNull.Value)
                {

                    // System.Convert.ToInt16 throws on text that is not a number and on numbers
                    // outside the Int16 range, so such values raise an error instead of returning
                    // Hidden.
                    if (System.Convert.ToInt16(value) == 1)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion is available; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
