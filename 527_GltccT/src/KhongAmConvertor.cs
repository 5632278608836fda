/*
 * Binds a decimal flag to a bool. Only the value 1 converts to true. Converting back yields boxed
 * integer 1 or 0 rather than a decimal.
 */
namespace GltccT
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(decimal), typeof(bool))]
    internal class KhongAmConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal num = (decimal) value;
            return num == 1;
        }

        /// <summary>
        /// The result is a boxed int, not a decimal.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (((bool) value) ? ((object) 1) : ((object) 0));
    }
}
