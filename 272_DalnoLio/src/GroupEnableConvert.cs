/*
 * Multi-binding converter that yields false as soon as any bound value, ignoring null and unset
 * ones, has the trimmed text "0", and true otherwise, including for a null array; ConvertBack
 * throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalnoLio
{
    public class GroupEnableConvert: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return true;

            return !values.Any(x => x != null && x != DependencyProperty.UnsetValue && x.ToString().Trim() == "0");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
