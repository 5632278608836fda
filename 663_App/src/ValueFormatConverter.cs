/*
 * Formats a bound value as a day-month-year date or as a whole number with group separators,
 * chosen by the converter parameter; any other parameter gives an empty string and null gives
 * null.
 */
using System;

namespace App
{
    internal class ValueFormatConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            string resultValue = "";
            switch (System.Convert.ToString(parameter))
            {
                case "date":
                    resultValue = string.Format("{0:dd-MM-yyyy}", value);
                    break;
                case "money":
                    // N00 rounds to no decimals, so 1234567.8 shows as "1,234,568" under an
                    // English culture; the current culture is used, not the culture argument.
                    resultValue = string.Format("{0:N00}", value);
                    break;
            }
            return resultValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
