/*
 * Formats a year and period pair from a multi-binding as a date range string, using NgayTC for the
 * period's first and last dates; it works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorlaNor;

namespace COSXLSX.COTHE_GTSP_NK
{
    class FromdateTodateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
          object parameter, CultureInfo culture)
        {
            int ky, nam;
            // values[0] is the year and values[1] the period; if either fails to parse as an
            // integer, the result is empty.
            if (Int32.TryParse(values[0].ToString(), out nam) && Int32.TryParse(values[1].ToString(), out ky))
            {

                // Out-of-range input, such as period 13 or year 1899, also gives an empty string.
                if (nam < 1900 || nam > 2079 || ky < 1 || ky > 12)
                    return "";
                else
                {
                    DateTime dFromdate_md = NgayTC.StartOfPeriod(nam, ky);
                    DateTime dTodate_md = NgayTC.EndOfPeriod(nam, ky);
                    // Both dates use the current culture's short date pattern rather than the
                    // culture argument, joined as "start -> end".
                    return string.Format("{0} -> {1}", dFromdate_md.ToShortDateString(), dTodate_md.ToShortDateString());
                }
            }
            else return "";
                
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
          object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
