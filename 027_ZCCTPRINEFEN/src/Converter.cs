/*
 * Converts between the group-filter codes "psno", "psco" and "noco" and the integers 0, 1 and 2
 * for WPF bindings.
 */
using System;
using System.Windows.Data;

namespace ZCCT_PRINEFEN
{
    internal class Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int groupfilter = 0;
            string val = "";
            // The value is trimmed first, so " psco " gives 1; any other string falls through to
            // 0, the same result as "psno".
            val = value.ToString().Trim();
            if (val.Equals("psno"))
                groupfilter = 0;
            else if (val.Equals("psco"))
                groupfilter = 1;
            else if (val.Equals("noco"))
                groupfilter = 2;
            return groupfilter;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            int groupfilter = 0;
            string val = "";
            // Null, DBNull and empty input give an empty string, and so does an integer outside 0
            // to 2.
            if (value != null && value != DBNull.Value && !string.IsNullOrEmpty(value.ToString()))
            {
                groupfilter = System.Convert.ToInt32(value);
                if (groupfilter == 0)
                {
                    val = "psno";
                }

                if (groupfilter == 1)
                {
                    val = "psco";
                }

                if (groupfilter == 2)
                {
                    val = "noco";
                }
            }

            return val;
        }
    }
}
