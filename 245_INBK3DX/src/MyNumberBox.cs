/*
 * A currency editor that uses the vi-VN culture without a currency symbol, with digits grouped in
 * threes and two decimal places.
 */
using System.Globalization;
using System.Windows.Controls;
namespace INBK3DX
{
    class MyNumberBox : Infragistics.Windows.Editors.XamCurrencyEditor
    {
        public MyNumberBox()
        {
            CultureInfo cultureInfo = new CultureInfo("vi-VN");
            cultureInfo.NumberFormat.CurrencySymbol = "";
            int[] grSize = new int[] { 3, 3, 3 };
            cultureInfo.NumberFormat.CurrencyGroupSizes = grSize;
            cultureInfo.NumberFormat.CurrencyDecimalDigits = 2;
            this.FormatProvider = cultureInfo;
        }
    }
}
