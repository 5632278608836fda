/*
 * Implements custom Ctrl+C and Ctrl+V for numeric editors. GetNumericEditor finds the focused
 * numeric editor, whether it is standalone or the editor of a grid cell. CtrlC formats the
 * editor's value onto the clipboard, and CtrlV parses single-line clipboard text back into the
 * editor. Both follow a rule string chosen by the M_NUM_CTRL_C and M_NUM_CTRL_V options: its first
 * letter picks the culture, and a trailing '1' keeps group separators when copying. The option
 * values are cached in static fields on first read and are not re-read afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Infragistics.Windows.Editors.Events;
using System.Xml.Serialization;
using System.Windows.Threading;


namespace DalnoLio
{
    internal class CopySo
    {
        /// <summary>
        /// Each entry is a letter followed by a digit, indexed by the option value minus one.
        /// </summary>
        private static readonly string[] Quytac_CtrlC = "W0;T0".Split(';');
        private static readonly string[] Quytac_CtrlV = "W1;T1".Split(';');
        private static string _num_Ctrlc = "";
        private static string M_NUM_CTRL_C
        {
            get
            {
                // An empty string means "not yet loaded", so the option is read until it yields
                // something. An empty result falls back to "2".
                if (_num_Ctrlc == "") _num_Ctrlc = Sys.Option["M_NUM_CTRL_C"].ToString();
                if (_num_Ctrlc == "") _num_Ctrlc = "2";
                return _num_Ctrlc;
            }
        }
        private static string _num_Ctrlv = "";
        private static string M_NUM_CTRL_V
        {
            get
            {
                if (_num_Ctrlv == "") _num_Ctrlv = Sys.Option["M_NUM_CTRL_V"].ToString();
                // Paste falls back to the copy setting when its own option is empty.
                if (_num_Ctrlv == "") _num_Ctrlv = M_NUM_CTRL_C;
                return _num_Ctrlv;
            }
        }
        //---
        private static string GetQuytac_CtrlC(string str)
        {
            // Out-of-range values fall back to the first entry; if the option converts to 2, index
            // 1 gives "T0".
            int itag = Sys.Data.TryToInt(str) - 1;
            if (itag < 0 || itag >= Quytac_CtrlC.Length) return Quytac_CtrlC[0];
            return Quytac_CtrlC[itag];
        }
        //---
        private static string GetQuytac_CtrlV(string str)
        {
            int itag = Sys.Data.TryToInt(str) - 1;
            if (itag < 0 || itag >= Quytac_CtrlV.Length) return Quytac_CtrlV[0];
            return Quytac_CtrlV[itag];
        }

        private static CultureInfo GetCulture(string qt)
        {
            CultureInfo culture = new CultureInfo("en-US", false);
            string StrSepatator = ",";
            string StrGroup = ".";
            // 'A' and 'T' use the thread culture and 'W' uses plain en-US. 'P', and any unlisted
            // letter, gets en-US with ',' as the decimal separator and '.' as the group separator;
            // 'C' sets '.' and ','.
            switch (qt[0])
            {
                case 'A':
                case 'T':
                    return Thread.CurrentThread.CurrentCulture;
                case 'W':
                    return culture;
                case 'P':
                    break;
                case 'C':
                    StrSepatator = ".";
                    StrGroup = ",";
                    break;
            }
            culture.NumberFormat.NumberDecimalSeparator = StrSepatator;
            culture.NumberFormat.NumberGroupSeparator = StrGroup;
            return culture;
        }
        //------
        internal static bool CtrlC()
        {
            if (Application.Current == null) return false;
            // The copy is queued at Background priority and the method returns false at once, so
            // the return value never reflects whether text was copied.
            Application.Current.Dispatcher.BeginInvoke(new Action(
            () =>
            {
                try
                {
                    Infragistics.Windows.Editors.XamNumericEditor txt = GetNumericEditor();
                    if (txt == null) return;
                    if (!txt.IsReadOnly && txt.IsEnabled) txt.StartEditMode();
                    string str = Format_CtrlC(txt);
                    if (str == null) return;
                    Clipboard.SetText(str, TextDataFormat.UnicodeText);
                }
                catch
                {
                }
            }), DispatcherPriority.Background);
            return false;
        }
        private static string Format_CtrlC(Infragistics.Windows.Editors.XamNumericEditor txt)
        {
            string str="";
            string qt = GetQuytac_CtrlC(M_NUM_CTRL_C);
            CultureInfo culture = GetCulture(qt);
            // 'T' copies the displayed text, while 'C', 'P' and 'W' format the decimal Value. Any
            // other letter leaves str as "".
            switch (qt[0])
            {
                case 'T':
                    str = txt.Text;
                    break;
                case 'C':
                case 'P':
                case 'W':
                    str = string.Format(culture, "{0}", Convert.ToDecimal(txt.Value));
                    break;
            }
            // Without a trailing '1', group separators are removed; for example, "1,234.50"
            // becomes "1234.50" when the culture groups with ','.
            if (!qt.EndsWith("1"))
                str = str.Replace(culture.NumberFormat.NumberGroupSeparator, "");
            return str;
        }
        //---
        internal static bool CtrlV()
        {
            try
            {
                string str = Clipboard.GetText();
                if (string.IsNullOrEmpty(str)) return false;
                // Multi-line clipboard text returns false without touching the editor.
                str = str.Replace("\r", "").Trim('\n');
                string[] strs = str.Split('\n');
                if (strs.Length > 1) return false;
                str = strs[0].Trim();
                Infragistics.Windows.Editors.XamNumericEditor txt = GetNumericEditor();
                if (txt == null) return false;
                if (txt.IsReadOnly || !txt.IsEnabled) return false;
                string qt = GetQuytac_CtrlV(M_NUM_CTRL_V);
                NumberFormatInfo format = GetCulture(qt).NumberFormat;
                string StrSepatator = format.NumberDecimalSeparator;
                string StrGroup = format.NumberGroupSeparator;
                string[] tachuoi = str.Split((StrSepatator + StrGroup).ToCharArray());
                // With two or more separators, the first one is taken as grouping and the last as
                // decimal. Under '.'-decimal rules, "1.234,56" has dp '.' and ds ',' and becomes
                // "1234.56".
                if (tachuoi.Length > 2)
                {
                    string dp = str[tachuoi[0].Length].ToString();
                    string ds = str[str.Length - tachuoi[tachuoi.Length - 1].Length - 1].ToString();
                    if (StrSepatator != ds)
                    {
                        str = str.Replace(dp, "");
                        str = str.Replace(ds, StrSepatator);
                    }
                }
                str = str.Replace(StrGroup, "");
                decimal d = 0;
                // Text that fails to parse leaves the editor's value as it is.
                if (!decimal.TryParse(str, NumberStyles.Number, format, out d))
                    return true;
                txt.StartEditMode();
                // ExRateTextBox takes the pasted number through RateF instead of Value.
                if (txt is ExRateTextBox) (txt as ExRateTextBox).RateF = d;
                else txt.Value = d;
                txt.UpdateLayout();
            }
            catch
            {
            }
            // Every path past the multi-line check returns true, including swallowed exceptions.
            return true;
        }
        //---
        internal static Infragistics.Windows.Editors.XamNumericEditor GetNumericEditor()
        {
            // Types are matched exactly, so subclasses of NumericTextBox or ExRateTextBox are not
            // recognised.
            IInputElement e = Keyboard.FocusedElement;
            if (e == null) return null;
            Type t = e.GetType();
            if (t.Equals(typeof(NumericTextBox))) return e as Infragistics.Windows.Editors.XamNumericEditor;
            if (t.Equals(typeof(ExRateTextBox))) return e as Infragistics.Windows.Editors.XamNumericEditor;
            if (e is Infragistics.Windows.Editors.SectionsList)
            {
                Infragistics.Windows.Editors.XamNumericEditor txt1 = Form.FindParentOrTemplateParentOf<Infragistics.Windows.Editors.XamNumericEditor>(e as DependencyObject);
                if (txt1 != null) return txt1;
            }
            if (t.Equals(typeof(Infragistics.Windows.DataPresenter.CellValuePresenter)))
            {
                Infragistics.Windows.DataPresenter.CellValuePresenter v =Keyboard.FocusedElement as Infragistics.Windows.DataPresenter.CellValuePresenter;
                // A grid cell whose field disallows editing yields no editor, so paste is refused
                // there.
                if (v.Field.Settings.AllowEdit == false) return null;
                if (v.Editor != null)
                {
                    if (v.Editor.GetType().Equals(typeof(NumericTextBox)) || v.Editor.GetType().Equals(typeof(ExRateTextBox))) return v.Editor as Infragistics.Windows.Editors.XamNumericEditor;
                }
                return null;
            }
            else
            {
                // Otherwise the code looks for an enclosing grid cell, for when focus sits inside
                // a cell's editor.
                DependencyObject obj = ControlLib.ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.DataPresenter.CellValuePresenter));
                if (obj != null)
                {
                    Infragistics.Windows.DataPresenter.CellValuePresenter cvp = obj as Infragistics.Windows.DataPresenter.CellValuePresenter;
                    if (cvp.Field.Settings.AllowEdit == false) return null;
                    if (cvp.Editor.GetType().Equals(typeof(NumericTextBox)) || cvp.Editor.GetType().Equals(typeof(ExRateTextBox))) return cvp.Editor as Infragistics.Windows.Editors.XamNumericEditor;
                }
                return null;
            }
        }
        private static object GetCtrlCValue()
        {
            string str = Clipboard.GetText();
            return str;
        }
    }

}
