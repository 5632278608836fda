using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalnoLio
{
    /// <summary>
    /// Turns the code a CodeValueBindingObject holds (the voucher's currency, ma_nt) into the value
    /// the parameter names. "BackGround": a voucher in the base currency (M_MA_NT0) keeps the
    /// window's own background (null); another currency gets the info brush, so it stands out.
    /// Any other parameter passes the code through unchanged.
    /// </summary>
    public class CodeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string code = value == null ? "" : value.ToString().Trim();
            if (parameter != null && parameter.ToString() == "BackGround")
                return code == "" || code == StartupBase.M_MA_NT0.Trim() ? null : SystemColors.InfoBrush;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
