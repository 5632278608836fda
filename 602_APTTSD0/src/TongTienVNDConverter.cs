/*
 * Multiplies the first bound value by the second for a WPF multi-binding; ConvertBack returns
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace APTTSD0
{
    // tinh tong tien VND = tien ngoai te x ty gia
    public class TongTienVNDConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            decimal tien = 0, tyGia = 0;
            // A missing, null or unparsable value leaves its factor 0, so the result is 0; "100"
            // and "23.5" give 2350.0.
            if (values != null && values.Length > 1)
            {
                if (values[0] != null) decimal.TryParse(values[0].ToString(), out tien);
                if (values[1] != null) decimal.TryParse(values[1].ToString(), out tyGia);
            }
            return tien * tyGia;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
