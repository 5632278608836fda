/*
 * Decides, for a multi-binding, whether a field should be enabled. It returns false only when the
 * first bound value is a true flag and the second is a blank code. It returns true in every other
 * case, including unknown parameters and unset inputs.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FXHSPBCC
{
    class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null values, or a DBNull or unset first value, fall through to the final return
            // true, so the target stays true until the bindings resolve.
            if (values != null)
            {
                if (values[0] != DBNull.Value && values[0] != System.Windows.DependencyProperty.UnsetValue)
                {
                    // The parameter names which code the second value holds, and both known cases
                    // apply the same test. Any other parameter yields true, but the parameter
                    // itself must be non-null for ToString.
                    switch (parameter.ToString())
                    {
                        case "ma_px":
                            if (values != null && values[0] != DBNull.Value && values[0] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                // The first value must be a boxed bool, or this cast throws.
                                bool manline = (bool)values[0];
                                string _ma_px = "";
                                if (values[1] != null && values[1] != DBNull.Value && values[1] != System.Windows.DependencyProperty.UnsetValue)
                                    _ma_px = values[1].ToString();
                                // Example: values {true, "  "} trim to empty and return false,
                                // while {true, "X01"} or {false, ""} skip this return and reach
                                // true.
                                if (manline && string.IsNullOrEmpty(_ma_px.Trim()))
                                    return false;
                            }
                            break;
                        case "so_lsx":
                            if (values != null && values[0] != DBNull.Value && values[0] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                bool manline = (bool)values[0];
                                string _so_lsx = "";
                                if (values[1] != null && values[1] != DBNull.Value && values[1] != System.Windows.DependencyProperty.UnsetValue)
                                    _so_lsx = values[1].ToString();
                                if (manline && string.IsNullOrEmpty(_so_lsx.Trim()))
                                    return false;
                            }
                            break;
                        default:
                            break;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Only one-way use is supported, so any write-back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
