/*
 * Ignores its input and returns "Visible" when the current transaction's ma_nt equals the M_MA_NT0
 * option, otherwise "Hidden". It reads the first row of the first table on every conversion.
 */
using System;
using System.Windows.Controls;

namespace ARCTHD4
{
    public class MaNt0Converter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() ==
                   JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString()
                       ? "Visible"
                       : "Hidden";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
