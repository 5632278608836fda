/*
 * Currency editor that formats with its own vi-VN culture object: no currency symbol, digits
 * grouped in threes and two decimals.
 */
using System;
using System.Windows.Controls;
using SysLib;
using System.Windows;
using System.Windows.Media.Effects;
using SmReport;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace INBK4X
{
    class MyNumberBox : XamCurrencyEditor
    {
        public MyNumberBox()
        {
             // A new, writable culture object per editor, so changing its number format affects no
             // other control.
             System.Globalization.CultureInfo custom = new System.Globalization.CultureInfo("vi-VN");
             custom.NumberFormat.CurrencySymbol = "";
             custom.NumberFormat.CurrencyGroupSizes = new Int32[] { 3, 3, 3 };
             custom.NumberFormat.CurrencyDecimalDigits = 2;
            FormatProvider = custom;
        }
    }
}
