/*
 * Turns a numeric display format string into an editor mask of the form {double:-18.N}, where N is
 * the number of characters after the first '.' in the part before any ';'. Null, unset, empty or
 * unusable formats keep the default of two decimals.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace DalnoLio
{
    [ValueConversion(typeof(object), typeof(object))]
    public class ConverterFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string mask = "{double:-18.2}";

            if (value != null && value != DependencyProperty.UnsetValue)
            {
                string str = value.ToString();
                string format = "";

                if (str.Contains(";"))
                {
                    // Only the first ';'-separated section counts, so "#,##0.000;(#,##0.000)" is
                    // read as "#,##0.000".
                    format = str.Split(';')[0].Trim();
                }
                else
                {
                    format = str.Trim();
                }

                int index = format.IndexOf('.');
                // A dot that comes first or last falls through both branches and keeps the default
                // mask. "0.000" gives index 1 and a three-character tail, so the mask becomes
                // {double:-18.3}.
                if (index > 0 && index < format.Length - 1)
                {
                    {
                        mask = "{double:-18.";
                        mask += format.Substring(index + 1).Length;
                        mask += "}";
                    }
                }
                else if (!string.IsNullOrEmpty(format.Trim()) && index == -1)
                {
                    mask = "{double:-18.0}";
                }
            }
            return mask;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
