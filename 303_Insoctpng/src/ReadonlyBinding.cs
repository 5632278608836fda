using System;
using System.Windows.Data;

namespace Insoctpng
{
    /// <summary>
    /// Multi-value converter of the voucher's state flags. With "GT;check1Thue" the values are
    /// edit mode, several tax invoices, the tax line count and the amount-changed flag: the
    /// result is true only while editing with one tax invoice, exactly one tax line and an amount
    /// just recalculated. Other parameters give the edit mode (values[0]).
    /// </summary>
    public class ReadonlyBinding : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool editMode = ToBool(values, 0);
            string[] para = (parameter ?? string.Empty).ToString().Trim().Split(';');
            if (para.Length > 1 && para[0].ToUpper() == "GT" && para[1].ToLower() == "check1thue")
            {
                int count = 0;
                if (values.Length > 2 && values[2] != null) int.TryParse(values[2].ToString(), out count);
                return editMode && !ToBool(values, 1) && count == 1 && ToBool(values, 3);
            }
            return editMode;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool ToBool(object[] values, int index)
        {
            bool result = false;
            if (values.Length > index && values[index] != null) bool.TryParse(values[index].ToString(), out result);
            return result;
        }
    }
}
