/*
 * Converts bound values to a bool used as an enabled flag. It returns false only when the
 * converter parameter is "tk_cn" and the first value's text is "1", and true in every other case.
 * ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TNCNDmNs
{
    class IsEnabledTkCn : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retVal = true;

            if (parameter != null)
            {
                string param = parameter.ToString();

                switch (param)
                {
                    case "tk_cn":
                        // A null or unset first value counts as enabled. This keeps a binding that
                        // has not resolved from disabling the control.
                        if (values[0] != null && values[0] != DependencyProperty.UnsetValue)
                        {
                            if (values[0].ToString() == "1")
                                retVal = false;
                        }
                        break;
                }
            }

            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
