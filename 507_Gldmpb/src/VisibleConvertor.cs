/*
 * WPF binding converter that shows an element (Visible) when the bound bool equals VisibleValue
 * and hides it (Hidden) otherwise, with the reverse mapping for ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Gldmpb
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class VisibleConvertor : IValueConverter
    {
        private bool _visibleValue = false;
        public bool VisibleValue
        {
            get { return _visibleValue; }
            set { _visibleValue = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a non-null bool, or the cast throws. With VisibleValue false,
            // false gives Visible and true gives Hidden.
            bool boolValue = (bool)value;

            if (boolValue == VisibleValue)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visValue = (Visibility)value;

            // Any state other than Visible, Collapsed included, converts back to the opposite of
            // VisibleValue.
            if (visValue == Visibility.Visible)
                return _visibleValue;
            else
                return !_visibleValue;
        }

        #endregion
    }
}
