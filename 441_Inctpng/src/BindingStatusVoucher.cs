/*
 * Maps a status code to the index of its first matching row in the shared status table, and maps a
 * row index back to that row's code.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SmVoucherLib;
namespace Inctpng
{
    class BindingStatusVoucher : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = -1;
            if (value != null && !string.IsNullOrEmpty(value.ToString().Trim()))
            {
                var rows = SmVoucherLib.StartUpTrans.tbStatus.Select("Ma_post =" + (value != null ? value.ToString() : null));
                // Index stays -1 when the value is blank or no row matches.
                if (rows.Length > 0) index = SmVoucherLib.StartUpTrans.tbStatus.Rows.IndexOf(rows[0]);
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int index = -1;
                // A failed parse sets index to 0, so only a parsed -1 skips the row lookup.
                int.TryParse(value.ToString(), out index);
                if (index != -1)   return SmVoucherLib.StartUpTrans.tbStatus.Rows[index]["ma_post"];
            }
            // Falls back to the ma_post of the current voucher-type info.
            return SmVoucherLib.StartUpTrans.DmctInfo["ma_post"];
        }
    }

}
