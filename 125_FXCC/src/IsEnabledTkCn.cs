/*
 * A multi-value converter that turns bound values into a bool enable flag. Only the "tk_cn"
 * parameter inspects values, and only the first one. Every other case, including a null parameter,
 * returns true.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace FXCC
{
    class IsEnabledTkCn : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool _IsEnable = true;
            if (parameter != null)
            {
                string s = parameter.ToString();

                switch (s)
                {
                    case "tk_cn":
                        // A null or unset value (binding not yet resolved) keeps the default of enabled.
                        if (values[0] != null && values[0] != DependencyProperty.UnsetValue)
                        {
                            // For example, values[0] equal to "1" gives false (disabled), while
                            // "0" or any other text gives true.
                            if (values[0].ToString() == "1")
                                _IsEnable = false;
                            else _IsEnable = true;
                        }
                        break;
                }
            }
            return _IsEnable;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way only, so any binding that tries to write back throws.
            throw new NotSupportedException();
        }
    }
}
