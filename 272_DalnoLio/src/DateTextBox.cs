/*
 * Date editor on the Infragistics XamDateTimeEditor that limits dates to a fixed range and can
 * refuse to give up focus while empty. As digits are typed, it moves the selection from one date
 * part to the next. When focus enters, it records the current date so IsDataChanged can compare
 * against it later. Invalid text in edit mode is kept rather than reverted, and short text is
 * completed with the current year before parsing.
 */
using System;
using System.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio.ControlLib;

namespace DalnoLio
{
    public partial class DateTextBox : XamDateTimeEditor
    {
        /// <summary>
        /// Defaults to true. When it is false, an enabled, editable editor with no value keeps the
        /// keyboard focus.
        /// </summary>
        public static readonly DependencyProperty AllowEmptyProperty = DependencyProperty.Register("AllowEmpty", typeof(System.Boolean), typeof(DateTextBox), new UIPropertyMetadata(true));
        public static readonly DependencyProperty dValueProperty = DependencyProperty.Register("dValue", typeof(DateTime), typeof(DateTextBox), new UIPropertyMetadata(new DateTime()));

        /// <summary>
        /// Class-wide defaults: no margin, a date mask, a space as the prompt character, and a
        /// drop-down button shown only while editing.
        /// </summary>
        static DateTextBox()
        {
            FrameworkElement.MarginProperty.OverrideMetadata(typeof(DateTextBox), new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));
            XamMaskedEditor.MaskProperty.OverrideMetadata(typeof(DateTextBox), new FrameworkPropertyMetadata("{date}"));
            XamMaskedEditor.PromptCharProperty.OverrideMetadata(typeof(DateTextBox), new FrameworkPropertyMetadata(' '));
            XamDateTimeEditor.DropDownButtonDisplayModeProperty.OverrideMetadata(typeof(DateTextBox), new FrameworkPropertyMetadata(DropDownButtonDisplayMode.OnlyInEditMode));
        }

        /// <summary>
        /// 현재 TextBox의 날짜값
        /// </summary>
        public DateTime dValue
        {
            get
            {
                // Reads the editor's date value rather than dValueProperty and drops the time
                // part; a null value yields DateTime's default.
                object obj = GetValue(XamDateTimeEditor.DateValueProperty);
                if (obj == null)
                    return new DateTime();
                else
                {
                    var dt = (DateTime)obj;
                    return dt.Date;
                }
            }
            set
            {
                Value = value;
            }
        }

        public DateTextBox()
        {
            FormatProvider = Thread.CurrentThread.CurrentCulture;
            SetValue(Validation.ErrorTemplateProperty, null);    // Wpf의 Validation Adorner가 Error를 표시하는 것을 막기 위해서

            // Valid 가능한 값
            ValueConstraint vc = new ValueConstraint();
            // Dates outside 1900-01-01 to 2079-06-06 inclusive fail the editor's validation.
            vc.MinInclusive = new DateTime(1900, 1, 1);
            vc.MaxInclusive = new DateTime(2079, 6, 6);
            SetValue(Infragistics.Windows.Editors.ValueEditor.ValueConstraintProperty, vc);

            SpinIncrement = 0;
        }

        public Boolean AllowEmpty
        {
            get { return (Boolean)GetValue(AllowEmptyProperty); }
            set { SetValue(AllowEmptyProperty, value); }
        }

        /// <summary>
        /// Baseline for IsDataChanged; it is refreshed in OnPreviewGotKeyboardFocus only when focus
        /// arrives from outside.
        /// </summary>
        private DateTime oldvalue = DateTime.MinValue;

        public bool IsDataChanged { get { return (oldvalue != this.dValue); } }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (this.AllowEmpty == false && IsEnabled == true && IsReadOnly == false)
            {
                // Handling the event keeps focus here. Edit mode is re-entered at Background
                // priority, so that happens after the current focus change has been processed.
                if (Value == null || Value == DBNull.Value)
                {
                    InvalidValueBehavior = InvalidValueBehavior.RetainValue;
                    e.Handled = true;   //Focus 강제이동 차단

                    Action act = () => { IsInEditMode = true; };
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, act);
                }
            }
            base.OnPreviewLostKeyboardFocus(e);
        }

        protected override void OnEditModeValidationError(EditModeValidationErrorEventArgs args)
        {
            // Text of 6 to 9 characters is treated as a date missing its year. For example,
            // "02/29/" becomes "02/29/" plus the current year and is parsed with the current
            // culture. In every branch the invalid text is kept instead of reverted.
            if (Text.Length >= 6 && Text.Length < 10)
            {
                string str = Text;
                str += DateTime.Now.Year.ToString();
                DateTime result;

                // 날짜를 입력하였을 때 에디터의 날짜값이 제대로 표시되지 못 하는 경우가 있음. ex) 입력값 = 0229 (DtpBasMonth)
                // 그래서 Text 속성을 다시 지정해 줌. 지정하지 않아도 되는 경우도 있음. 그러나 이렇게 하면 텍스트가 미리 지정된 포멧에 맡게 변경이 됨. ex) 2016-2-29 => 2016-02-29
                if (DateTime.TryParse(str, out result) == true)
                {
                    this.Text = str;
                    args.InvalidValueBehavior = InvalidValueBehavior.RetainValue;
                    args.Handled = true;    //다시 Value를 할당하지 않는다.
                }
                else
                {
                    args.InvalidValueBehavior = InvalidValueBehavior.RetainValue;
                }
            }
            else
            {
                args.InvalidValueBehavior = InvalidValueBehavior.RetainValue;
            }
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // When nothing is selected, the first two characters are selected so typing replaces
            // the leading date part.
            if (SelectionLength == 0)
            {
                SelectionStart = 0;
                SelectionLength = 2;
            }

            base.OnPreviewGotKeyboardFocus(e);

            // Focus moving inside the control leaves the baseline alone; only focus arriving from
            // outside refreshes oldvalue.
            if (this.IsFocusWithin) return;
            oldvalue = this.dValue;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!IsReadOnly)
            {
                int vnk1 = KeyInterop.VirtualKeyFromKey(Key.NumPad0);
                int vnk2 = KeyInterop.VirtualKeyFromKey(Key.NumPad9);
                int vnk3 = KeyInterop.VirtualKeyFromKey(Key.D0);
                int vnk4 = KeyInterop.VirtualKeyFromKey(Key.D9);

                int nKey = KeyInterop.VirtualKeyFromKey(e.Key);
                // Virtual-key codes for 0 to 9 are contiguous on both the number row and the
                // keypad, so these two range checks cover every digit.
                if ((nKey >= vnk1 && nKey <= vnk2) || (nKey >= vnk3 && nKey <= vnk4))
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        int pos = this.SelectionStart;

                        // The positions assume two-character first and second parts, each followed
                        // by one separator. With the caret at 2, the selection jumps to characters
                        // 3-4; with the caret at 5, it jumps to the four characters starting at 6.
                        string[] strs = this.Text.Split('/', '-', Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
                        if (strs[0].Length == 2 && pos == 2)
                        {
                            this.SelectionStart = 3;
                            this.SelectionLength = 2;
                        }
                        else if (strs.Length > 1 && strs[1].Length == 2 && pos == 5)
                        {
                            this.SelectionStart = 6;
                            this.SelectionLength = 4;
                        }
                    }
                }
            }
            base.OnKeyUp(e);
        }
    }
}
