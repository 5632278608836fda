/*
 * One-way converter that blanks a bound value when its text equals StartupBase.M_MA_NT0. Every
 * other value, including null, UnsetValue and whitespace-only text, passes through unchanged. The
 * whole text must match, so a value that only contains M_MA_NT0 is kept. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using JalroTra;
namespace ZCCOTDBK2
{
    class BindingMa_nt0 : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {   
            if (value != null && value != DependencyProperty.UnsetValue)
                if (!string.IsNullOrEmpty(value.ToString().Trim()))
                    if (value.ToString().Equals(StartupBase.M_MA_NT0)) return "";
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
