/*
 * Identity converter: both directions return the incoming value untouched, so a binding that uses
 * it passes data through as if no conversion took place.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace DalnoLio
{
    [ValueConversion(typeof(object), typeof(object))]
    public class ConverterValue : IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
