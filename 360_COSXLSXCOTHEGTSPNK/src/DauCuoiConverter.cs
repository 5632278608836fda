/*
 * Turns a numeric value into a Vietnamese period label for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorlaNor;

namespace COSXLSX.COTHE_GTSP_NK
{
    class DauCuoiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            int lan;
            // Any value whose text parses as an integer gets a label: 1 gives "Đầu kỳ", any other
            // integer such as 0 or 2 gives "Cuối kỳ"; non-numeric text gives an empty string.
            if (Int32.TryParse(value.ToString(), out lan))
            {
                if (lan == 1) return "Đầu kỳ";
                else return "Cuối kỳ";
            }
            else return "";
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
