/*
 * Two WPF value converters: one shows a zero-based Int32 as one-based (0 becomes 1), and the other
 * picks one of two fixed labels from a bool.
 */
using POHDNK;
using System;
using System.Globalization;
using System.Windows.Data;

namespace POHDNK
{
    public class IdRecordConverterXamDataGrid : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed Int32, and any other type throws.
            return (Int32)value + 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
    public class BindingTextStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value) return "Xử lý";
            else return "Trạng thái";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
