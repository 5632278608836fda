/*
 * Pass-through converter that returns the value unchanged in both directions; ExRateTextBox puts
 * it on the bindings it builds or copies.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace JalroTra
{
    public class ConverterValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return value;
        }
       
    }
}
