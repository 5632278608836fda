/*
 * Value converter whose Convert ignores the bound value, target type, parameter and culture and
 * hands back one fixed format string, so every binding through it gets the same mask.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Apdc
{
    class FormatToMaskConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The string is a literal; changing it changes the mask for all bindings that use this
            // converter.
            string s = "{double:-6.5}";
            return s; ;

        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion

    }
}
