/*
 * Currency editor that formats numbers by Vietnamese culture rules, with no currency symbol and
 * two decimal places.
 */
namespace INBK1N
{
    class MyNumberBox : Infragistics.Windows.Editors.XamCurrencyEditor
    {
        public MyNumberBox()
        {
            System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo("vi-VN");
            cul.NumberFormat.CurrencySymbol = "";
            // Digits are grouped in threes, e.g. 1234567 shows as 1 234 567 with the culture's
            // group separator.
            cul.NumberFormat.CurrencyGroupSizes = new int[] { 3, 3, 3 };
            cul.NumberFormat.CurrencyDecimalDigits = 2;
            FormatProvider = cul;
        }
    }
}
