/*
 * Converts a value to one of two period labels: an integer 1 gives the first label, any other
 * integer gives the second, and text that does not parse as an integer gives an empty string.
 * Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace FaTheTs
{
    class DauCuoiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int dc_dk = 0;
            if (Int32.TryParse(value.ToString(), out dc_dk))
	        {
                if (dc_dk == 1)
                    return "Đầu kỳ";
                else
                    return "Cuối kỳ";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
