/*
 * Turns a set of bound values into an enabled flag: false as soon as any value's text trims to
 * "0", true otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace JalroTra
{
    public class GroupEnableConvert : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return true;
            // Null and unset entries are skipped, so a null array or all-unset values give true.
            // For example, {1, " 0 "} gives false.
            return !values.Any(x => x != null && x!=DependencyProperty.UnsetValue && x.ToString().Trim() == "0");

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
