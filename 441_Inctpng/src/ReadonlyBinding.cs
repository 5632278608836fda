using System;
using System.Globalization;
using System.Windows.Data;

namespace Inctpng
{
    /// <summary>
    /// The multi-value converter behind FrmInctpng.IsUpdateTTT1hd (parameter "GT;check1Thue"):
    /// values are IsInEditMode, IsCheckedNhieu_hdThue, CtgtRecordCount and IsTienChange. It is true
    /// while a voucher is edited with a single tax invoice (not several), exactly one tax line and
    /// changed amounts, the case in which OnTTT1HdChange copies the header's invoice into that line.
    /// </summary>
    public class ReadonlyBinding : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] para = (parameter ?? "").ToString().Trim().Split(';');
            if (para.Length > 1 && para[0].ToUpper() == "GT" && para[1].ToLower() == "check1thue" && values.Length >= 4)
            {
                return ToBool(values[0]) && !ToBool(values[1]) && ToInt(values[2]) == 1 && ToBool(values[3]);
            }
            return values.Length > 0 && ToBool(values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool ToBool(object value)
        {
            bool b;
            return value != null && bool.TryParse(value.ToString(), out b) && b;
        }

        private static int ToInt(object value)
        {
            int i;
            return value != null && int.TryParse(value.ToString(), out i) ? i : 0;
        }
    }
}
