/*
 * Supplies one fixed numeric edit mask to bindings. Convert ignores the bound value, target type,
 * parameter and culture and returns the same mask string on every call. ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Editors;

namespace COTDSD0
{
    internal class FormatToMaskConverter : IValueConverter
    {


        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string mask = @"{double:-6.5}";
            return mask;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
