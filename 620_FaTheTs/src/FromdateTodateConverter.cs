/*
 * Turns a year and a period number into a text range of the period's start and end dates, each
 * formatted dd-MM-yyyy and joined by an arrow. Any value that does not parse, or is out of range,
 * gives an empty string.
 */
using System;
using System.Windows.Data;

namespace FaTheTs
{
    /// <summary>
    /// Converter chuyển đổi từ năm + kỳ sang chuỗi text dd-MM-yyyy -> dd-MM-yyyy
    /// </summary>
    class FromdateTodateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int nam, ky;
            if (  Int32.TryParse(values[0].ToString(), out nam) &&
                  Int32.TryParse(values[1].ToString(), out ky))
	        {
                // Years outside 1900–2079 and periods outside 1–12 are rejected before the period
                // helpers run; for example, period 13 or year 1899 returns an empty string.
                if (nam < 1900 || nam > 2079 || ky <1 || ky > 12)
                    return "";

                DateTime tu_ngay = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                DateTime den_ngay = LorlaNor.NgayTC.EndOfPeriod(nam, ky);
                string st_tu_ngay = String.Format("{0:dd-MM-yyyy}",tu_ngay);
                string st_den_ngay = String.Format("{0:dd-MM-yyyy}", den_ngay);
                return String.Format("{0} -> {1}", st_tu_ngay, st_den_ngay);
            }
            return "";  
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
