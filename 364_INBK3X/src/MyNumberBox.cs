namespace INBK3X
{
    class MyNumberBox : Infragistics.Windows.Editors.XamCurrencyEditor
    {
        public MyNumberBox()
        {
            System.Globalization.CultureInfo C = new System.Globalization.CultureInfo("vi-VN");
            C.NumberFormat.CurrencySymbol = "";
            // Vietnamese culture with no currency symbol, digits grouped by three, two decimal
            // places.
            int[] A = { 3, 3, 3 };
            C.NumberFormat.CurrencyGroupSizes = A;
            C.NumberFormat.CurrencyDecimalDigits = 2;
            this.FormatProvider = C;
        }
    }
}
