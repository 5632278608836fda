/*
 * Picks, for a multi-binding, the first value when the language is "Ma" and the second value
 * otherwise, turning null into an empty string.
 */
using System;

namespace App
{
    class LanValueConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Kept across calls, so a null array or a DBNull or unset first value returns the previous
        /// result, or "" before any.
        /// </summary>
        string result = "";
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(values != null)
            {
                // Only the first value is checked, even when the second is the one returned.
                if(values[0] != System.DBNull.Value && values[0] != System.Windows.DependencyProperty.UnsetValue)
                {
                    switch (JalroTra.StartupBase.M_LAN)
                    {
                        case "Ma":
                            result = values[0] == null ? "" : values[0].ToString();
                            break;
                        default:
                            result = values[1] == null ? "" : values[1].ToString();
                            break;
                    }
               }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
