/*
 * Decimal editor for forms and grid cells. Its mask follows its Format through a one-way binding,
 * and its number separators live in a private copy of the thread culture. On entering edit mode or
 * typing a digit, it reads the mask's decimal count. With zero decimals, the caret goes to the end
 * and a 0 value is replaced by the typed digit; otherwise the caret lands before the decimal
 * separator. Pressing "=" opens a PopupCalculator, which closes once focus leaves both the editor
 * and the popup. Two snapshots track edits: oldvalue is taken when keyboard focus enters from
 * outside and drives IsDataChanged, while OldValue is refreshed on every GotFocus.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Windows.Threading;
using System.Windows.Interop;

namespace DalnoLio
{
    public partial class NumericTextBox : Infragistics.Windows.Editors.XamNumericEditor
    {
        public PopupCalculator popup = null;
        /// <summary>
        /// Holds decimal.MinValue until the first focus, so before then IsDataChanged reads true
        /// for any other value.
        /// </summary>
        decimal oldvalue = decimal.MinValue;

        static NumericTextBox()
        {
            IsFocusProperty = DependencyProperty.Register("IsFocus", typeof(bool),
                typeof(MaskedTextBox), new UIPropertyMetadata(false));

            MarginProperty.OverrideMetadata(typeof(NumericTextBox),
                new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));

            // Default mask. The digits after '.' (2 here) are the decimal count that
            // OnEditModeStarted and OnPreviewKeyDown read; the constructor's binding replaces this
            // mask per instance.
            XamMaskedEditor.MaskProperty.OverrideMetadata(typeof(NumericTextBox),
                new FrameworkPropertyMetadata("{double:-18.2}"));

            XamMaskedEditor.PromptCharProperty.OverrideMetadata(typeof(NumericTextBox),
                new FrameworkPropertyMetadata(' '));

            // Value is held as a decimal, which nValue converts back from.
            Infragistics.Windows.Editors.ValueEditor.ValueTypeProperty.OverrideMetadata(typeof(NumericTextBox),
              new FrameworkPropertyMetadata(typeof(decimal)));


            XamMaskedEditor.SpinIncrementProperty.OverrideMetadata(typeof(NumericTextBox),
               new FrameworkPropertyMetadata(0));
        }

        public NumericTextBox()
        {
            // In the designer, the editor is left without the culture clone, binding and
            // resources.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
    
            Validation.SetErrorTemplate(this, null);
            // A clone, so the separator setters below change only this editor and not the thread's
            // culture.
            this.FormatProvider = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            ConverterFormat f = new ConverterFormat();
            Binding binding = new Binding("Format");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = f;
            // Mask follows the Format property one way, converted by ConverterFormat, so changing
            // Format re-masks the editor.
            this.SetBinding(XamMaskedEditor.MaskProperty, binding);
            this.SpinIncrement = 0;
          
            ControlLib.ControlFunction.AddResource(this, "/SmStyle4;component/NumericTextBoxStyles.xaml");
        }

        /// <summary>
        /// Creates the popup once and reuses it; each opening clears the popup's text box and moves
        /// focus into it.
        /// </summary>
        internal void ShowCal()
        {
            if (popup == null)
            {
                popup = new PopupCalculator();
                popup.PlacementTarget = this;
            }
            popup.txt.Text = string.Empty;
            popup.IsOpen = true;
            popup.txt.Focus();
        }
        internal void CloseCal()
        {
            if (popup == null) return;
            popup.IsOpen = false;
            // Dropping the reference makes the next ShowCal build a fresh popup.
            popup = null;
        }
        #region Biến
        /// <summary>
        /// Compares the current value with the snapshot taken when focus entered.
        /// </summary>
        public bool IsDataChanged
        {
            get { return oldvalue != nValue; }
        }
        #endregion

        protected override void OnEditModeEnded(EditModeEndedEventArgs args)
        {
            // An emptied editor stores 0 instead of null: into the hosting grid cell when one is
            // found, otherwise into Value.
            if (string.IsNullOrEmpty(this.Text))
            {
                var cellPresenter = ControlLib.ControlFunction.GetCellValuePresenter(this);
                if (cellPresenter != null) cellPresenter.Value = 0;
                else this.Value = 0;
            }
          
            base.OnEditModeEnded(args);
        }
        protected override void OnEditModeStarted(EditModeStartedEventArgs args)
        {
            // Runs when F2 is held or nothing is selected. Positioning is queued at Background
            // priority, so it runs after base.OnEditModeStarted below.
            if (Keyboard.IsKeyDown(Key.F2) || this.SelectionLength == 0)//đưa con trỏ lên sau cùng
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    try
                    {
                        // Same test as in OnPreviewKeyDown: either Format is present without ".",
                        // or the mask has zero digits after '.', as in "{double:-18.0}". In those
                        // cases the caret goes to the end.
                        if (!(this.Format == null ||
                             this.Format.Contains(".")) ||
                                (this.Mask.Contains(".") && Convert.ToDecimal(this.Mask.Substring(this.Mask.IndexOf('.') + 1, this.Mask.IndexOf('}') - this.Mask.IndexOf('.') - 1)) == 0)
                            )
                            this.SelectionStart = this.TextLength;
                        else
                        {
                            #region Bỏ qua chuỗi hậu tố...vd (240,000. USD) => bỏ qua 5 ký tự phần " USD)"
                            // Puts the caret just before the decimal separator. For "1,234.50" the
                            // separator is at index 5, p becomes 8 - 5 = 3, and SelectionStart
                            // becomes 8 - 3 = 5.
                            int p = this.Text.IndexOf(NumberDecimalSeparator);
                            if (p != -1)
                            {
                                p = this.Text.Length - p; // độ dài chuỗi tạo thành sau dấu phân cách 
                                this.SelectionStart = this.TextLength - p; // chiều dài số - p = index điểm cần đến
                            }
                            #endregion
                        }
                    }
                    catch (Exception) { }
                    // A failure while reading the mask is swallowed above; the selection is
                    // collapsed either way.
                    this.SelectionLength = 0;
                }));
            base.OnEditModeStarted(args);
        }

        #region Helper Properties

        /// <summary>
        /// Value as a decimal, with null, DBNull and unconvertible values all read as 0. The setter
        /// writes Value directly.
        /// </summary>
        public decimal nValue
        {
            get
            {
                decimal objnValue = 0;
                if (this.Value == null || this.Value == DBNull.Value) return objnValue;
                try
                {
                    objnValue = Convert.ToDecimal(this.Value);
                }
                catch (Exception)
                {
                }
                return objnValue;
            }
            set
            {
                this.Value = value;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {

            base.OnKeyUp(e);
            if (this.IsReadOnly) return;
            // Unshifted OemPlus is the "=" key on the US layout; with Shift held it is "+" and is
            // left to the editor.
            if (e.Key == System.Windows.Input.Key.OemPlus &&
                 !Keyboard.IsKeyDown(Key.LeftShift) &&
                !Keyboard.IsKeyDown(Key.RightShift))
            {
                ShowCal();
            }

        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // For a digit key on a whole-number editor holding 0, selecting all lets the typed
            // digit replace the 0 instead of joining it.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
               (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
               )
                if (!(this.Format == null ||
                     this.Format.Contains(".")) ||
                        (this.Mask.Contains(".") && Convert.ToDecimal(this.Mask.Substring(this.Mask.IndexOf('.') + 1, this.Mask.IndexOf('}') - this.Mask.IndexOf('.') - 1)) == 0)
                    )
                    if (this.nValue == 0)
                        this.SelectAll();
            base.OnPreviewKeyDown(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape reaches the base handler already marked handled; every other key is passed on
            // unhandled.
            e.Handled = e.Key == System.Windows.Input.Key.Escape;
            base.OnKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // The popup stays open while focus has moved into it.
            if (popup != null && !popup.IsFocusWithin) CloseCal();
        }

        public string NumberGroupSeparator
        {
            get { return (this.FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator; }
            set
            {
                // An empty group separator becomes a single space, whereas the decimal separator
                // rejects an empty value with ArgumentNullException.
                if (value.Equals("")) value = " ";
                (this.FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator = value;
            }
        }
        public string NumberDecimalSeparator
        {
            get { return (this.FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator; }
            set
            {
                if (value.Equals("")) throw new ArgumentNullException("The value cannot empty.", new Exception());
                (this.FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator = value;
            }
        }

        /// <summary>
        /// Registered in the static constructor rather than in this field's initializer.
        /// </summary>
        public static readonly DependencyProperty IsFocusProperty;
        public bool IsFocus
        {
            get { return (bool)GetValue(IsFocusProperty); }
            set { SetValue(IsFocusProperty, value); }
        }

        decimal oValue = 0;
        public decimal OldValue
        {
            get { return oValue; }
            set { oValue = value; }
        }


        /// <summary>
        /// Snapshot refreshed on every GotFocus with a non-null Value, unlike oldvalue.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (this.Value != null) OldValue = nValue;
            base.OnGotFocus(e);
        }
     
        #endregion
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            // Focus moving between parts inside the editor keeps the earlier snapshot, so
            // IsDataChanged covers the whole visit.
            if (this.IsFocusWithin) return;
            oldvalue = this.nValue;
        }
    }
}
