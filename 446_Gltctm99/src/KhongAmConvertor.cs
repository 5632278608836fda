/*
 * Value converter that turns a decimal into a bool, true only for 1, and turns a bool back into 1
 * or 0.
 */
namespace Gltctm99
{
    using System;
    using System.Windows.Data;

    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A database null reads as false.
            if (value is DBNull) return false;
            // Unboxing requires a boxed decimal. For example, 1 gives true, while 0, 2 or -1 give
            // false.
            decimal z = (decimal)value;
            return (z == 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True becomes 1 and false becomes 0.
            return (bool)value ? 1 : 0;
        }

        #endregion
    }

}
