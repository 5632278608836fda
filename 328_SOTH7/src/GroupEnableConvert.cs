/*
 * Computes a single enabled flag from several bound values. The result is false as soon as any
 * value's text is exactly "0", and true otherwise, including when the array is empty.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SOTH7
{
    public class GroupEnableConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isEnabled = true;
            foreach (Object value in values)
            {
                // Null and DependencyProperty.UnsetValue, for bindings that have not resolved yet,
                // are skipped, so they never disable the group.
                if (value != null && value != DependencyProperty.UnsetValue)
                    if (value.ToString() == "0")
                        isEnabled = false;
            }

            return isEnabled;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
