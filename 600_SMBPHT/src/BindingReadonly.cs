/*
 * Decides whether a field pair passes a required-when-flagged rule. values[0] is a bool flag and
 * values[1] is the code text. For parameter "ma_px" or "so_lsx", the result is false only when the
 * flag is true and the code is blank. Every other case returns true, including an unset first
 * value, a DBNull first value or any other parameter. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace SMBPHT
{
    class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isflag;
            string ma;
            string so_lsx;
            if (values != null
                    && values[0] != System.DBNull.Value
                    && values[0] != DependencyProperty.UnsetValue)
            {
                // Both cases apply the same rule; the parameter only chooses which named pair is
                // being checked.
                switch (parameter.ToString())
                {
                    case "ma_px" :
                        if (values != null
                        && values[0] != System.DBNull.Value && values[0] != DependencyProperty.UnsetValue)
                        {
                            isflag = (bool)values[0];
                            ma = "";
                            // A DBNull or unset code counts as empty, so it is treated the same as
                            // a blank string.
                            if (values[1] != System.DBNull.Value
                                && values[1] != DependencyProperty.UnsetValue)
                                ma = values[1].ToString();
                            // Example: flag true and code "   " trims to empty and yields false.
                            // Flag false, or a code of "X1", falls through to true.
                            if (isflag && string.IsNullOrEmpty(ma.Trim()))
                                return false;
                        }
                        break;
                    case "so_lsx":
                        if (values != null
                            && values[0] != System.DBNull.Value && values[0] != DependencyProperty.UnsetValue)
                        {
                            isflag = (bool)values[0];
                            so_lsx = "";
                            if (values[1] != System.DBNull.Value
                                && values[1] != DependencyProperty.UnsetValue)
                                so_lsx = values[1].ToString();
                            if (isflag && string.IsNullOrEmpty(so_lsx.Trim()))
                                return false;
                        }
                        break;
                }

            }
            // Reached whenever the rule is not violated, including an unset, DBNull or null values
            // array.
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter has no reverse mapping, so a binding that writes back through it fails
            // with NotSupportedException.
            throw new NotSupportedException();
        }

    }
}
