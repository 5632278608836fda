/*
 * Turns a value and a parameter into a bool. Null inputs give false. Parameters "3", "4" and "5"
 * give true unless the value is "3", and any other parameter gives true unless the value is "4".
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace Gltctm200
{
    [ValueConversion(typeof(String), typeof(bool))]
    class EditConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debug.WriteLine(value, "EditConverter");
            if (parameter == null || value == null) return false;
            // For example, parameter "4" with value "3" gives false, and parameter "1" with value
            // "3" gives true.
            if (parameter.ToString().Trim() == "3" || parameter.ToString().Trim() == "4" || parameter.ToString().Trim() == "5")
            {
                if (value.ToString().Trim() != "3") return true;
            }
            else
            {
                if (value.ToString().Trim() != "4") return true;
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
