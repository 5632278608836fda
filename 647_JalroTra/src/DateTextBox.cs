using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.Editors;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace JalroTra
{
    /// <summary>
    /// Date editor that completes a missing year, can refuse to be left empty, and moves the
    /// selection between date segments while digits are typed.
    /// </summary>
    public partial class DateTextBox : XamDateTimeEditor
    {
        public static readonly DependencyProperty AllowEmptyProperty = DependencyProperty.Register(
            "AllowEmpty", typeof(bool),
            typeof(DateTextBox),
            new UIPropertyMetadata(true));

        public bool AllowEmpty
        {
            get { return (bool)GetValue(AllowEmptyProperty); }
            set { SetValue(AllowEmptyProperty, value); }
        }

        public static readonly DependencyProperty dValueProperty = DependencyProperty.Register("dValue", typeof(DateTime), typeof(DateTextBox), new UIPropertyMetadata(new DateTime()));

        /// <summary>
        /// This reads the base DateValue. It returns default(DateTime) when no date is set, and the
        /// setter writes Value.
        /// </summary>
        public DateTime dValue
        {
            get
            {
                if (GetValue(DateValueProperty) != null)
                    return (DateTime)GetValue(DateValueProperty);
                else
                    return new DateTime();
            }
            set
            {
                this.Value = value;
            }
        }
        public DateTextBox()
        {
            this.Margin = new Thickness(0, 0, 0, 0);            
            this.FormatProvider = Thread.CurrentThread.CurrentCulture;
            this.Mask = "{date}";
            this.PromptChar = ' ';
            ValueConstraint vc = new ValueConstraint();
            // Dates outside this inclusive range fail the editor's validation.
            vc.MinInclusive = new DateTime(1900, 1, 1);
            vc.MaxInclusive = new DateTime(2079, 6, 6);
            this.SetValue(Infragistics.Windows.Editors.ValueEditor.ValueConstraintProperty, vc);
            this.ExecutedCommand += DateTextBox_ExecutedCommand;
            // With no spin step and no drop-down, the date changes only by typing.
            this.SpinIncrement = 0;
            this.DropDownButtonDisplayMode = DropDownButtonDisplayMode.Never;
        }

        private void DateTextBox_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
        {
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (this.Value != null)
            {
                if (this.Value == DBNull.Value)
                {
                    // When the box is empty, AllowEmpty is false and the box is editable, the
                    // focus change is cancelled. Edit mode is re-entered on a background dispatch,
                    // so the user must enter a date before leaving.
                    if (!this.AllowEmpty && this.IsEnabled && !this.IsReadOnly)
                    {
                        this.InvalidValueBehavior = InvalidValueBehavior.AllowLeavingField;
                        e.Handled = true;
                        var action = new Action(() =>
                        {
                            this.IsInEditMode = true;
                        });
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
                    }
                }
                else
                {  
                    // This is the culture's date text before the first space. If it differs from
                    // the typed text, the focus change is cancelled.
                    string Str = dValue.Date.ToString().Split(' ')[0];
                    if (!Str.Equals(this.Text))
                    {
                        this.InvalidValueBehavior = InvalidValueBehavior.AllowLeavingField;
                        e.Handled = true;
                    }
                }
            }
            base.OnPreviewLostKeyboardFocus(e);
        }

        protected override void OnEditModeValidationError(Infragistics.Windows.Editors.Events.EditModeValidationErrorEventArgs args)
        {
            // 6 to 9 characters means the year is missing or partial. The current year is
            // appended, so "05/03/" (6 chars) becomes 10 chars. The text is kept only if it then
            // parses.
            if (this.Text.Length >= 6 && this.Text.Length < 10)
            {
                string Str = this.Text;
                Str += DateTime.Now.Year;
                DateTime ResultTime;
                if (DateTime.TryParse(Str, out ResultTime))
                {
                    this.Text = Str;
                    args.InvalidValueBehavior = Infragistics.Windows.Editors.InvalidValueBehavior.AllowLeavingField;
                    args.Handled = true;
                }
                else
                {
                    // Every branch lets the field be left. Only a successful year completion marks
                    // the error as handled.
                    args.InvalidValueBehavior = Infragistics.Windows.Editors.InvalidValueBehavior.AllowLeavingField;
                }
            }
            else
            {
                args.InvalidValueBehavior = Infragistics.Windows.Editors.InvalidValueBehavior.AllowLeavingField;
            }
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // On entry with nothing selected, the first two characters are selected so typing
            // overwrites the first segment.
            if (this.SelectionLength == 0)
            {
                this.SelectionStart = 0;
                this.SelectionLength = 2;
            }
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape never reaches the base editor, so the base handling of that key does not run.
            if (e.Key != System.Windows.Input.Key.Escape)
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!this.IsReadOnly)
            {
                var lowVirkey1 = KeyInterop.VirtualKeyFromKey(Key.NumPad0);
                var lowVirkey2 = KeyInterop.VirtualKeyFromKey(Key.NumPad9);
                var highVirkey1 = KeyInterop.VirtualKeyFromKey(Key.D0);
                var highVirkey2 = KeyInterop.VirtualKeyFromKey(Key.D9);
                var virkey = KeyInterop.VirtualKeyFromKey(e.Key);
                // This handles digits from either the top row or the numpad. Once a two-digit
                // segment is complete and the caret sits after it (index 2 or 5), the next segment
                // is selected: 3..4, then 6..9. This assumes a one-character date separator and
                // two-digit first segments.
                if ((virkey >= lowVirkey1 && virkey <= lowVirkey2) || (virkey >= highVirkey1 && virkey <= highVirkey2))
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        int int_Index = this.SelectionStart;
                        string[] arStrDate = this.Text.Split(Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
                        if (arStrDate[0].Length == 2 && int_Index == 2)
                        {
                            this.SelectionStart = 3;
                            this.SelectionLength = 2;
                        }
                        else
                        {
                            if (arStrDate[1].Length == 2 && int_Index == 5)
                            {
                                this.SelectionStart = 6;
                                this.SelectionLength = 4;
                            }
                        }
                    }
                }
            }
            base.OnKeyUp(e);
        }
    }
}
