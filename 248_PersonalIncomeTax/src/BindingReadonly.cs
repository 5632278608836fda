/*
 * Multi-value converter that yields false or true from the grid's edit mode and a per-row flag. It
 * returns false only when all of these hold: FrmTNCNCDK.IsInEditMode is true, values is not null,
 * the first bound value is set and not DBNull, the converter parameter is one of luong, thuong,
 * khac or tien_gt, and the third bound value is true. Every other case falls through to true,
 * including an unset third value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PersonalIncomeTax
{

    public class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A null IsInEditMode counts the same as edit mode being off, so the result is true.
            if (FrmTNCNCDK.IsInEditMode != null)
                if (FrmTNCNCDK.IsInEditMode.Value)
                    if (values != null)
                    {
                        if (values[0] != DBNull.Value && values[0] != DependencyProperty.UnsetValue)
                            switch (parameter.ToString())
                            {
                                // All four recognised parameters apply the same rule. Any other
                                // parameter value leaves the switch and ends in true.
                                case "luong":
                                    {
                                        // values[2] is tested for UnsetValue before the bool cast,
                                        // because unboxing UnsetValue to bool would throw while
                                        // the source is not yet resolved.
                                        if (values[2].Equals(DependencyProperty.UnsetValue))
                                            break;
                                        if (((bool)values[2]))
                                            return false;
                                        break;
                                    }
                                case "thuong":
                                    {
                                        if (values[2].Equals(DependencyProperty.UnsetValue))
                                            break;
                                        if (((bool)values[2]))
                                            return false;
                                        break;
                                    }
                                case "khac":
                                    {
                                        if (values[2].Equals(DependencyProperty.UnsetValue))
                                            break;
                                        if (((bool)values[2]))
                                            return false;
                                        break;
                                    }
                                case "tien_gt":
                                    {
                                        if (values[2].Equals(DependencyProperty.UnsetValue))
                                            break;
                                        if (((bool)values[2]))
                                            return false;
                                        break;
                                    }
                            }
                    }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Convert is supported, so bindings that use this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
