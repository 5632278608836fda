/*
 * Turns a bound value into an Infragistics mask string whose number of decimal places matches the
 * digits after the point in the value's text, falling back to a two-decimal mask when no count can
 * be read.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace JalroTra
{
    public class ConverterFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string fm = "{double:-14.2}";
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                string sValue = value.ToString();
                string sValueF = "";
                // Only the text before the first semicolon is used.
                if (sValue.Contains(";"))
                {
                    sValueF = sValue.Split(';')[0].Trim();
                }
                else
                {
                    sValueF = sValue.Trim();
                }

                // Examples: "12.345" gives "{double:-14.3}"; "12" gives "{double:-14.0}"; "12.",
                // ".5", empty text, null or an unset value keep the default "{double:-14.2}".
                int x = sValueF.IndexOf('.');
                if (x > 0 && x < sValueF.Length - 1)
                {
                    fm = "{double:-14.";
                    fm += sValueF.Substring(x + 1).Length.ToString();
                    fm += "}";
                }
                else if (!string.IsNullOrEmpty(sValueF.Trim()) && x == -1)
                {
                    fm = "{double:-14.0}";
                }
            }

            return fm;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
