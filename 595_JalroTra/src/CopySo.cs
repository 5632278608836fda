/*
 * Copies the value of the focused numeric editor to the clipboard and pastes clipboard text into
 * it, converting number text between separator conventions. An option number read from Sys.Option
 * selects a rule string. The rule's first letter picks the culture and formatting path, and its
 * trailing digit decides whether group separators are kept on copy. Both directions share
 * GetNumericEditor, which resolves keyboard focus to a standalone numeric box or to the editor
 * inside a focused grid cell. Copy runs later on the application dispatcher, while paste runs at
 * once and returns false for the cases it leaves alone.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Selection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace JalroTra
{
    internal class CopySo
    {
        /// <summary>
        /// Cached option values, where an empty string means not yet read; each option is looked up
        /// once and then reused for the life of the process.
        /// </summary>
        private static string _num_Ctrlc = "";
        private static string _num_Ctrlv = "";

        private static string M_NUM_CTRL_C
        {
            get
            {
                // If the option is empty, the cache takes "2"; storing that default also stops
                // later lookups.
                if (_num_Ctrlc == "")
                    _num_Ctrlc = Sys.Option["M_NUM_CTRL_C"].ToString();
                if (_num_Ctrlc == "")
                    _num_Ctrlc = "2";
                return _num_Ctrlc;
            }
        }
        private static string M_NUM_CTRL_V
        {
            get
            {
                if (_num_Ctrlv == "")
                    _num_Ctrlv = Sys.Option["M_NUM_CTRL_V"].ToString();
                // Paste falls back to the copy setting when its own option is empty.
                if (_num_Ctrlv == "")
                    _num_Ctrlv = M_NUM_CTRL_C;
                return _num_Ctrlv;
            }
        }

        #region Copy so

        /// <summary>
        /// Rule tables indexed by option number minus one, so option "1" selects the first entry
        /// and "2" the second.
        /// </summary>
        static readonly string[] Quytac_CtrlC = "W0;T0".Split(';');
        static readonly string[] Quytac_CtrlV = "W1;T1".Split(';');
        static string GetQuytac_CtrlC(string str)
        {
            // An out-of-range option falls back to the first rule. For example, "2" gives po 1 and
            // the rule "T0", while "7" gives po 6, which is out of range, so the result is "W0".
            int po = Sys.Data.TryToInt(str) - 1;
            if (po < 0 || po >= Quytac_CtrlC.Length)
                return Quytac_CtrlC[0];
            return Quytac_CtrlC[po];
        }

        static string GetQuytac_CtrlV(string str)
        {
            int po = Sys.Data.TryToInt(str) - 1;
            if (po < 0 || po >= Quytac_CtrlV.Length)
                return Quytac_CtrlV[0];
            return Quytac_CtrlV[po];
        }

        /// <summary>
        /// 'A' and 'T' return the thread culture, and 'W' returns CultureInfo.CurrentCulture
        /// unchanged. 'P' sets a comma decimal separator with dot grouping on the current culture's
        /// NumberFormat, and 'C' sets a dot decimal separator with comma grouping. Any other letter
        /// gets the same settings as 'P'.
        /// </summary>
        static CultureInfo GetCulture(string qt)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string sepDec = ",";
            string sepGrp = ".";
            switch (qt[0])
            {
                case 'A':
                    return System.Threading.Thread.CurrentThread.CurrentCulture;
                case 'P':
                    break;
                case 'C':
                    sepDec = ".";
                    sepGrp = ",";
                    break;
                case 'T':
                    return System.Threading.Thread.CurrentThread.CurrentCulture;
                case 'W':
                    return culture;
            }
            culture.NumberFormat.NumberDecimalSeparator = sepDec;
            culture.NumberFormat.NumberGroupSeparator = sepGrp;
            return culture;
        }

        internal static bool CtrlC()
        {
            // Without a WPF application there is no dispatcher to queue the copy on.
            if (System.Windows.Application.Current == null) return false;
            // The copy is queued at Background priority and the method returns false straight
            // away, so the caller never learns whether the copy succeeded. Any exception inside
            // the queued work is swallowed.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    Control obj = GetNumericEditor(false);
                    if (obj == null) return;
                    if (obj is NumericTextBox)
                    {
                        NumericTextBox txt = (NumericTextBox)obj;
                        // An editable NumericTextBox is put into edit mode before its text or
                        // value is read.
                        if (!txt.IsReadOnly && txt.IsEnabled) txt.StartEditMode();
                    }

                    string txtCopy = Format_CtrlC(obj);
                    if (txtCopy == null) return;
                    System.Windows.Clipboard.SetText(txtCopy, System.Windows.TextDataFormat.UnicodeText);
                }
                catch { return; }
            }), System.Windows.Threading.DispatcherPriority.Background);

            return false;
        }

        /// <summary>
        /// Produces the clipboard text from the editor. Rule 'T' copies the displayed text as is,
        /// while 'C', 'P' and 'W' read the numeric value and format it with the rule's culture.
        /// </summary>
        static string Format_CtrlC(System.Windows.Controls.Control txt)
        {
            string txtCopy = "";
            string qt = GetQuytac_CtrlC(M_NUM_CTRL_C);
            CultureInfo culture = GetCulture(qt);

            switch (qt[0])
            {
                case 'T':
                    if (txt is XamNumericEditor)
                        txtCopy = ((XamNumericEditor)(txt as XamNumericEditor)).Text;
                    else if (txt is System.Windows.Controls.TextBox)
                        txtCopy = (txt as System.Windows.Controls.TextBox).Text;
                    break;
                case 'C':
                case 'P':
                case 'W':
                    // For a TextBox the text is parsed with the thread culture; if parsing fails,
                    // d stays 0 and "0" is copied.
                    decimal d = 0;
                    if (txt is XamNumericEditor)
                        d = System.Convert.ToDecimal(((XamNumericEditor)(txt as XamNumericEditor)).Value);
                    else
                    {
                        CultureInfo oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                        decimal.TryParse((txt as System.Windows.Controls.TextBox).Text, System.Globalization.NumberStyles.Number, oldCulture, out d);
                    }

                    // The general decimal format writes no group separators, so only the decimal
                    // separator comes from the culture; for example, 1234.5 under 'P' becomes
                    // "1234,5".
                    txtCopy = string.Format(culture, "{0}", d);
                    break;
            }


            // Rules not ending in "1" strip group separators, and both copy rules end in "0". For
            // example, a 'T' text "1,234.5" under comma grouping is copied as "1234.5".
            if (!qt.EndsWith("1"))
                txtCopy = txtCopy.Replace(culture.NumberFormat.NumberGroupSeparator, "");
            return txtCopy;
        }
        #endregion

        #region Paste so
        /// <summary>
        /// Returns false when the clipboard is empty, holds more than one line, or has no editable
        /// numeric editor to paste into. Otherwise it returns true, even when the text is not a
        /// number or an exception is thrown.
        /// </summary>
        internal static bool CtrlV()
        {
            try
            {
                string ds = System.Windows.Clipboard.GetText();
                if (string.IsNullOrEmpty(ds)) return false;
                string[] arrayData;

                string txt;
                Control obj;
                // Carriage returns are removed and surrounding newlines trimmed, so a single line
                // with a trailing newline still counts as one line.
                txt = ds.Replace("\r", "").Trim('\n');
                arrayData = txt.Split('\n');
                if (arrayData.Length > 1) return false;

                txt = arrayData[0].Trim();
                obj = GetNumericEditor(true);
                XamNumericEditor numui = obj as XamNumericEditor;
                if (numui == null) return false;
                if (numui.IsReadOnly || !numui.IsEnabled)
                    return false;

                string qt = GetQuytac_CtrlV(M_NUM_CTRL_V);
                CultureInfo culture = GetCulture(qt);
                NumberFormatInfo f = culture.NumberFormat;
                string seDec = f.NumberDecimalSeparator;
                string seGr = f.NumberGroupSeparator;

                // Splitting on both separators of the paste culture counts the separators present;
                // the case chosen below decides which one is treated as decimal.
                string[] arrayTxt = txt.Split((seDec + seGr).ToCharArray());
                switch (arrayTxt.Length)
                {
                    case 1:
                        break;
                    // A single separator is read as decimal only when more than three characters
                    // precede it. With '.' decimal and ',' grouping, "1234,5" becomes "1234.5",
                    // while "1,234" keeps its comma, which is later removed as grouping.
                    case 2: //chi co 1 sepa
                        {
                            string tmp = txt[arrayTxt[0].Length].ToString();
                            if (arrayTxt[0].Length > 3)
                                txt = txt.Replace(tmp, seDec);
                            break;
                        }
                    default:
                        {
                            // With two or more separators, the first one is taken as grouping and
                            // removed everywhere, and the last one becomes the decimal separator.
                            // For example, "1.234.567,89" with '.' decimal becomes "1234567,89"
                            // and then "1234567.89".
                            string seDTemp = txt[arrayTxt[0].Length].ToString();
                            string seGTemp = txt[txt.Length - arrayTxt[arrayTxt.Length - 1].Length - 1].ToString();

                            txt = txt.Replace(seDTemp, "");
                            if (seDec != seGTemp)
                                txt = txt.Replace(seGTemp, seDec);
                            break;
                        }
                }

                // If parsing fails, the editor keeps its existing value.
                txt = txt.Replace(seGr, "");
                decimal d = 0;
                
                // Parsing uses the rule's NumberFormat, the same one whose separators the text was
                // normalised to above.
                if (!decimal.TryParse(txt, System.Globalization.NumberStyles.Number, f, out d))
                    return true;
                // ExRateTextBox receives the number through RateF instead of Value.
                numui.StartEditMode();
                if (numui is ExRateTextBox)
                    (numui as ExRateTextBox).RateF = d;
                else
                    numui.Value = d;
                numui.UpdateLayout();
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Maps keyboard focus to the editor to act on, or returns null. NumericTextBox and
        /// ExRateTextBox are matched by exact type, so subclasses of them fall through to the later
        /// checks.
        /// </summary>
        internal static Control GetNumericEditor(bool ispaste)
        {
            IInputElement ctrl = Keyboard.FocusedElement;
            if (ctrl == null) return null;

            Type t = ctrl.GetType();

            CellValuePresenter obj;
            DependencyObject p;

            if (t.Equals(typeof(NumericTextBox)))
            {
                return ctrl as XamNumericEditor;
            }
            else if (t.Equals(typeof(ExRateTextBox)))
            {
                return ctrl as Infragistics.Windows.Editors.XamNumericEditor;
            }
            else if (ctrl is Infragistics.Windows.Editors.SectionsList)
            {
                // Focus can sit on the inner SectionsList of a numeric editor, so the enclosing
                // XamNumericEditor is searched for.
                XamNumericEditor numtxt = Form.FindParentOrTemplateParentOf<Infragistics.Windows.Editors.XamNumericEditor>(ctrl as DependencyObject);
                if (numtxt != null)
                    return numtxt;
            }

            if (ctrl is ExSummaryTextBoxCopy)
            {
                return ctrl as Control;
            }

            if (t.Equals(typeof(Infragistics.Windows.DataPresenter.CellValuePresenter)))
            {
                obj = System.Windows.Input.Keyboard.FocusedElement as Infragistics.Windows.DataPresenter.CellValuePresenter;
                // For paste, a cell whose field settings disallow editing yields null, so nothing
                // is pasted into it.
                if (ispaste && obj.Field.Settings.AllowEdit == false)
                    return null;
                
                if (obj.Editor != null)
                    if (obj.Editor.GetType().Equals(typeof(NumericTextBox))
                        || obj.Editor.GetType().Equals(typeof(ExRateTextBox)))
                        return obj.Editor as XamNumericEditor;

                return null;
            }
            else
            {
                // When focus is inside a cell's content rather than on the cell itself, the
                // nearest CellValuePresenter ancestor is used.
                p = ControlLib.ControlFunction.GetParentControl(System.Windows.Input.Keyboard.FocusedElement as DependencyObject, typeof(CellValuePresenter));
                if (p != null)
                {
                    obj = p as CellValuePresenter;
                    if (ispaste && obj.Field.Settings.AllowEdit == false)
                        return null;
                    if (obj.Editor.GetType().Equals(typeof(NumericTextBox))
                        || obj.Editor.GetType().Equals(typeof(ExRateTextBox)))
                        return obj.Editor as XamNumericEditor;
                }
                return null;
            }
        }

        private static object GetCtrlCValue()
        {
            string txt = System.Windows.Clipboard.GetText();
            return txt;
        }

        #endregion
    }
}
