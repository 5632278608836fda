/*
 * Multi-value converters for WPF bindings. ConverterPosition derives a left offset from a width,
 * and WindowActiveConverter passes an active flag through, returning false inside a designer.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace xStartup
{
    public class ConverterPosition : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double nLeft = 0;
            if (values != null)
            {
                // Only "LEFT", in any case, is handled; other parameters or null values give 0. A
                // width that cannot be parsed leaves nWidth at 0, so the result is 5; a width of
                // 120 gives 125.
                switch (parameter.ToString().ToUpper())
                {
                    case "LEFT":
                        double nWidth = 0;
                        bool suc = double.TryParse(values[0].ToString(), out nWidth);
                        nLeft = nWidth + 5;
                        break;
                }
            }
            return nLeft;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class WindowActiveConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool nActive = false;

            // Reads the metadata default of IsInDesignMode to detect a design-time host, and
            // returns false there without reading values.
            if ((bool)DesignerProperties.IsInDesignModeProperty.
                    GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                return false;
            }

            if (values != null)
            {
                Page p = values[1] as Page;
                // A first value that is not a bool, such as an unset binding, leaves the result
                // false.
                if (values[0] is bool)
                    nActive = (bool)values[0];
            }
            return nActive;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
