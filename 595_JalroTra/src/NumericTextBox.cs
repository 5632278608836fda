/*
 * A decimal numeric editor built on XamNumericEditor. It uses a per-control copy of the current
 * culture and gets its mask from its Format through a converter. On Loaded it rebinds its Value
 * through a value converter. Pressing the OemPlus key opens a popup calculator placed above or
 * below the editor, whichever fits on the screen. The editor records its value when it gains
 * focus, so IsDataChanged and OldValue can report edits. On unload it clears its bindings and
 * drops the popup, unless it is being unloaded because of a tab switch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using System.IO;
using SmErrorLib;
using System.Threading;
using System.Xml;
using System.Globalization;
namespace JalroTra
{
    public partial class NumericTextBox : XamNumericEditor
    {
        /// <summary>
        /// When true, Loaded moves keyboard focus to this editor.
        /// </summary>
        public static readonly DependencyProperty IsFocusProperty =
                   DependencyProperty.Register("IsFocus", typeof(bool), typeof(MaskedTextBox),
                   new UIPropertyMetadata(false));

        public PopupCalculator popup;
        
        /// <summary>
        /// The value captured when keyboard focus enters the editor, compared by IsDataChanged. It
        /// starts at decimal.MinValue, so until the first focus almost any value counts as changed.
        /// </summary>
        decimal oldvalue;
        /// <summary>
        /// Backing store for OldValue, set separately in OnGotFocus.
        /// </summary>
        decimal oValue;
        public NumericTextBox()
        {
            // The popup is created before the design-mode check, so it exists even in the
            // designer, where the rest of the setup is skipped.
            popup = new PopupCalculator();
            oldvalue = decimal.MinValue;
            oValue = 0;
            Margin = new Thickness(0, 0, 0, 0);
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // The culture is cloned because a clone is writable. This lets the separator
            // properties change this editor's number format without touching the thread's culture.
            FormatProvider = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            PromptChar = ' ';
            // This literal mask is only the starting value. The one-way binding below then sets
            // MaskProperty from this editor's Format, passed through ConverterFormat.
            Mask = "{double:-18.2}";
            ConverterFormat conv = new ConverterFormat();
            Binding binding = new Binding("Format");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = conv;
            this.SetBinding(MaskProperty, binding);
            ValueType = typeof(decimal);
            Loaded += NumericTextBox_Loaded;
            Unloaded += NumericTextBox_Unloaded;
            ControlLib.ControlFunction.AddResource(this, "/SmStyle;component/NumericTextBoxStyles.xaml");
            popup.PlacementTarget = this;
            popup.LostFocus += popup_LostFocus;
            // The popup is placed by placePopup and closes on its own when focus moves elsewhere.
            popup.CustomPopupPlacementCallback = placePopup;
            popup.StaysOpen = false;
            SpinIncrement = 0;
        }
        /// <summary>
        /// Opens the popup above the editor when showing it below would run past the primary
        /// screen's height, and below the editor otherwise.
        /// </summary>
        private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            double height = System.Windows.SystemParameters.PrimaryScreenHeight;
            // PointFromScreen of the screen origin gives the editor's screen position with its
            // sign flipped, so Abs(p.Y) is the editor's top edge on screen.
            Point p = this.PointFromScreen(new Point(0,0));

            // Example: a 1080-pixel screen, an editor top at 1000, an editor height of 25 and a
            // popup height of 200 give 1225. That exceeds 1080, so the popup opens above.
            double d = Math.Abs(p.Y) + ActualHeight +  popup.ActualHeight ;

            if (d > height)
            {
                return new CustomPopupPlacement[]
                {
                    new CustomPopupPlacement(
                          new Point((0.01) - offset.X, (- popup.ActualHeight) - offset.Y),
                          PopupPrimaryAxis.Horizontal)
                };
            }
            else
            {
                return new CustomPopupPlacement[]
                {
                    new CustomPopupPlacement(
                          new Point((0.01) - offset.X, ActualHeight - offset.Y),
                          PopupPrimaryAxis.None)
                };
            }
        }
        void popup_LostFocus(object sender, RoutedEventArgs e)
        {
            // The popup is closed only when focus has left it completely, not when focus moves
            // between its own parts.
            if (!popup.IsFocusWithin)
                popup.IsOpen = false;
        }
        /// <summary>
        /// Cleanup runs only when some element has focus and that element is neither a "TabItemEx"
        /// nor inside a XamTabControl. It is also skipped when ControlFunction reports a tab
        /// change, checked for the grid when the editor is in a cell and for the editor itself
        /// otherwise.
        /// </summary>
        private void NumericTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
            {
                CellValuePresenter cellvaluepresenter = ControlFunction.GetCellValuePresenter(this);
                if (cellvaluepresenter != null)
                {
                    if (ControlFunction.IsTabChanged(cellvaluepresenter.DataPresenter))
                        return;
                }
                else
                {
                    if (ControlFunction.IsTabChanged(this))
                        return;
                }
                try
                {
                    Resources.Clear();
                    BindingOperations.ClearAllBindings(this);
                    FormatProvider = null;
                    if (popup != null)
                    {
                        popup.LostFocus -= popup_LostFocus;
                        popup.CustomPopupPlacementCallback = null;
                        popup.PlacementTarget = null;
                        // After this the popup field is null, which is why OnKeyUp and OnLostFocus
                        // check it before use.
                        popup = null;
                    }
                    Loaded -= NumericTextBox_Loaded;
                    Unloaded -= NumericTextBox_Unloaded;
                }
                catch (Exception err)
                {
                    ErrorLog.CatchMessage(err);
                }
            }
        }

        /// <summary>
        /// True when the current value differs from the one captured as keyboard focus last entered
        /// the editor.
        /// </summary>
        public bool IsDataChanged
        {
            get
            {
                return oldvalue != nValue;
            }
        }

        /// <summary>
        /// Copies the existing Value binding by writing it to XAML and reading it back, adds
        /// ConverterValue to the copy, and applies it again. Any failure, such as a binding that is
        /// not a BindingEx, is swallowed and the original binding stays.
        /// </summary>
        void NumericTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ConverterValue conv = new ConverterValue();
                BindingExpression b = BindingOperations.GetBindingExpression(this, ValueProperty);
                if (b != null)
                {
                    string XamlBinding = XamlWriter.Save(b.ParentBinding);
                    StringReader stringReader = new StringReader(XamlBinding);
                    XmlReader xmlReader = XmlReader.Create(stringReader);
                    object o = XamlReader.Load(xmlReader);
                    if (o != null)
                    {
                        BindingEx binding = (BindingEx)o;
                        if (binding != null)
                        {
                            binding.Converter = conv;
                            this.SetBinding(ValueProperty, binding);
                        }
                    }
                }
            }
            catch { }

            if (IsFocus)
                this.Focus();
        }
        protected override void OnEditModeEnded(Infragistics.Windows.Editors.Events.EditModeEndedEventArgs args)
        {
            // When the text is left empty, zero is written back. It goes to the grid cell when the
            // editor sits in one, and to Value otherwise.
            if (string.IsNullOrEmpty(Text))
            {
                CellValuePresenter cellvaluepresenter = ControlFunction.GetCellValuePresenter(this);
                if (cellvaluepresenter != null)
                    cellvaluepresenter.Value = 0;
                else
                    Value = 0;
            }
            base.OnEditModeEnded(args);
        }

        protected override void OnEditModeStarted(Infragistics.Windows.Editors.Events.EditModeStartedEventArgs args)
        {
            // After F2, or when nothing is selected, the caret is moved at Background priority.
            // The move therefore runs after the editor's own edit-mode setup.
            if (Keyboard.IsKeyDown(Key.F2) || SelectionLength == 0)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(delegate()
                    {
                        try
                        {
                            // Whole-number formats put the caret at the end. The mask check reads
                            // the digits between '.' and '}', so "{double:-18.0}" yields 0 while
                            // "{double:-18.2}" yields 2.
                            if ((Format != null && !Format.Contains(".")) || (Mask.Contains(".")
                                && Convert.ToDecimal(Mask.Substring(Mask.IndexOf('.') + 1, Mask.IndexOf('}') - Mask.IndexOf('.') - 1)) == 0))
                            {
                                SelectionStart = TextLength;
                            }
                            else
                            {
                                int pos = Text.IndexOf(NumberDecimalSeparator);
                                if (pos != -1)
                                {
                                    // Places the caret just before the decimal separator. For
                                    // "1234.50", the separator is at index 4 and the length is 7,
                                    // so pos becomes 3 and the caret lands at 4.
                                    pos = Text.Length - pos;
                                    SelectionStart = TextLength - pos;
                                }
                            }
                        }
                        catch (Exception) { }
                        SelectionLength = 0;
                    }
                ));
            base.OnEditModeStarted(args);
        }

        /// <summary>
        /// Value read as a decimal. A null or unparsable Value reads as 0.
        /// </summary>
        public decimal nValue
        {
            get
            {
                decimal value = 0;
                if(Value!=null)
                    Decimal.TryParse(Value.ToString(),out value);
                return value;
            }
            set
            {
                Value = value;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // The OemPlus key without either Shift key, on an editable editor, opens the
            // calculator with empty input and focus in its text box.
            if (e.Key == Key.OemPlus &&
            !System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) &&
            !System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) &&
                    !IsReadOnly)
            {
                if (popup != null)
                {
                    popup.txt.Text = string.Empty;
                    popup.IsOpen = true;
                    popup.txt.Focus();
                }
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Key onum = e.Key;

            // In a whole-number format whose value is 0, pressing a digit first selects all, so
            // the digit replaces the zero instead of being added to it.
            if ((onum >= Key.D0 && onum <= Key.D9) || // 0-9
               (onum >= Key.NumPad0 && onum <= Key.NumPad9))    // numpad 0-9
            {
                if ((Format != null && !Format.Contains(".")) || (Mask.Contains(".")
                   && Convert.ToDecimal(Mask.Substring(Mask.IndexOf('.') + 1, Mask.IndexOf('}') - Mask.IndexOf('.') - 1)) == 0))
                {
                    if(nValue == 0)
                        SelectAll();
                }
            }
            base.OnPreviewKeyDown(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is marked handled before the base call, so it does not reach ordinary
            // handlers further up the tree.
            e.Handled= e.Key == Key.Escape;
            base.OnKeyDown(e);
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (popup != null && !popup.IsFocusWithin)
                popup.IsOpen = false;
        }

        public string NumberGroupSeparator
        {
            get
            {
                return (FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator;
            }
            set
            {
                // An empty group separator is stored as a single space. An empty decimal separator
                // is refused with an exception.
                if (value.Equals(""))
                    value = " ";
                (FormatProvider as CultureInfo).NumberFormat.NumberGroupSeparator = value;
            }
        }
        public string NumberDecimalSeparator
        {
            get
            {
                return (FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator;
            }
            set
            {
                if (value.Equals(""))
                    throw new ArgumentNullException("The value cannot empty.", new Exception());

                (FormatProvider as CultureInfo).NumberFormat.NumberDecimalSeparator = value;
            }
        }

        public bool IsFocus
        {
            get { return (bool)GetValue(IsFocusProperty); }
            set { SetValue(IsFocusProperty, value); }
        }

        public decimal OldValue
        {
            get { return oValue; }
            set { oValue = value; }
        }

        /// <summary>
        /// OldValue is refreshed on every focus gain while Value is non-null. This differs from
        /// oldvalue, which is captured only when keyboard focus first enters.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if(Value!=null)
                OldValue = nValue;
            base.OnGotFocus(e);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);

            // Focus moving between parts already inside the editor keeps the captured value, so
            // IsDataChanged still compares against the value from before the edit began.
            if (IsFocusWithin)
                return;
            oldvalue = nValue;
        }
    }
}
