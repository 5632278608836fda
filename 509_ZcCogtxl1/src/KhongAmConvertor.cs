/*
 * Converts between a decimal and a bool for WPF binding: exactly 1 maps to true and anything else
 * to false, and back to 1 or 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JalroTra;
using SmReport;
using SysLib;

namespace ZcCogtxl1
{
    [ValueConversion(typeof(decimal), typeof(bool))]
    internal class KhongAmConvertor : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed decimal, so null or another numeric type throws.
            var KT = (Decimal)value;
            return (KT == new Decimal(1));
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The value returned is a boxed int, not a decimal.
            return (bool)value ? 1 : 0;
        }

        #endregion
    }
}
