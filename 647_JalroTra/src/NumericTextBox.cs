/*
 * Extends a numeric editor to edit decimal values. It uses its own copy of the thread culture, so
 * the separator properties can be changed per control. The constructor binds Mask to Format and
 * wires the calculator popup. Loaded rebuilds the Value binding with a value converter, and
 * Unloaded tears the control down unless a tab switch is detected. While editing, the caret is put
 * before the fraction part, an empty entry becomes zero, and an unshifted plus key opens the
 * popup.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Windows.Editors; //xamNumericeditor
using Infragistics.Windows.Editors.Events; //Events for StartedEditMode/EndEditMode
using System.Threading; // Thread
using JalroTra.ControlLib;
using System.Xml;
using System.IO;
using System.Xml.Linq;


namespace JalroTra
{
    public class NumericTextBox : XamNumericEditor
    {
        /// <summary>
        /// Backing field for OldValue; it is written in OnGotFocus only when Value is non-null, so
        /// a null Value keeps the previous figure.
        /// </summary>
        private decimal oValue;

        /// <summary>
        /// Unloaded sets this to null, which is why OnKeyUp and OnLostFocus test it before use.
        /// </summary>
        public PopupCalculator popup = new PopupCalculator();

        public NumericTextBox()
        {
            Margin = new Thickness(0, 0, 0, 0);
            // In the designer none of the culture, mask binding, handlers or popup wiring below
            // are set up.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // A clone is writable, so the NumberGroupSeparator and NumberDecimalSeparator setters
            // change this control's copy and not the thread's culture.
            FormatProvider = (System.Globalization.CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();  //cho gridview lúc loaded ko lấy culture hiện tại ==> có lúc dấu "." có lúc ":"
            PromptChar = ' ';
            // The digits between '.' and '}' in the mask are what OnEditModeStarted and
            // OnPreviewKeyDown parse as the fraction-digit count, here 2.
            Mask = "{double:-14.2}";
            var converterFormat = new ConverterFormat();
            // One-way binding from this control's Format to Mask through ConverterFormat,
            // replacing the default mask above whenever Format changes.
            var bindingFormat = new Binding("Format");
            bindingFormat.Source = this;
            bindingFormat.Mode = BindingMode.OneWay;
            bindingFormat.Converter = converterFormat;
            this.SetBinding(MaskProperty, bindingFormat);

            ValueType = typeof(decimal);

            this.Loaded += NumericTextBox_Loaded;
            this.Unloaded += NumericTextBox_Unloaded;
            ControlFunction.AddResource(this, "/SmStyle;component/NumericTextBoxStyles.xaml");

            popup.PlacementTarget = this;
            popup.LostFocus += new RoutedEventHandler(popup_LostFocus);
            popup.CustomPopupPlacementCallback = placePopup;
            // With StaysOpen false the popup closes when focus or a click goes outside it.
            popup.StaysOpen = false;

            SpinIncrement = 0;
        }

        /// <summary>
        /// The negated screen origin gives this control's top on screen. If the control's top plus
        /// its height plus the popup's height would pass the primary screen height, the popup goes
        /// above the control, otherwise just below it. Example: top 900, height 24, popup 200 on a
        /// 1080 screen gives 1124, so it opens above.
        /// </summary>
        private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            double visualHeight = SystemParameters.PrimaryScreenHeight; //chieu cao man hinh
            Point point = PointFromScreen(new Point(0, 0));//vi tri so voi screen
            double tmp = Math.Abs(point.Y) + this.ActualHeight + popup.ActualHeight;

            if (tmp > visualHeight)
            {
                //Offset (sẽ chồng chéo lên cell đang edit)
                CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(0.01 - offset.X, -popup.ActualHeight - offset.Y),
                                                                    PopupPrimaryAxis.Horizontal);
                return new CustomPopupPlacement[] { placement1 };
            }
            else
            {
                //Offset (chỉ touch cell đang edit)
                CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(0.01 - offset.X, this.ActualHeight - offset.Y),
                                                                    PopupPrimaryAxis.None);
                return new CustomPopupPlacement[] { placement1 };
            }
        }

        private void popup_LostFocus(object sender, RoutedEventArgs e)
        {
            // Moving focus between parts inside the popup keeps it open; only leaving it
            // altogether closes it.
            if (!popup.IsFocusWithin)
            {
                popup.IsOpen = false;
            }
        }

        private void NumericTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup is skipped when nothing has focus, when focus is on a TabItemEx or inside a
            // XamTabControl, or when IsTabChanged reports a tab switch. In those cases the
            // bindings and popup stay intact for when the control is shown again.
            if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
            {
                // Inside a grid cell the tab check is made on the cell's DataPresenter instead of
                // on this editor.
                var cellValuePresenter = ControlFunction.GetCellValuePresenter(this);
                if (cellValuePresenter != null)
                {
                    if (ControlFunction.IsTabChanged(cellValuePresenter.DataPresenter)) return;
                }
                else
                    if (ControlFunction.IsTabChanged(this)) return;
                try
                {
                    Resources.Clear();
                    // This removes both the Format-to-Mask binding and the Value binding set up in
                    // Loaded.
                    BindingOperations.ClearAllBindings(this);
                    FormatProvider = null;

                    if (popup != null)
                    {
                        popup.LostFocus -= popup_LostFocus;
                        popup.CustomPopupPlacementCallback = null;
                        popup.PlacementTarget = null;
                        popup = null;
                    }

                    // With both handlers removed, a later reload neither rebuilds the Value
                    // binding nor runs this cleanup again.
                    this.Loaded -= NumericTextBox_Loaded;
                    this.Unloaded -= NumericTextBox_Unloaded;
                }
                catch (Exception Ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(Ex);
                }
            }
        }

        /// <summary>
        /// A binding already in use cannot be changed, so the current Value binding is copied by
        /// saving it to XAML and loading it back. The copy then gets a ConverterValue and replaces
        /// the original. Any failure in this round trip, including a binding that is not a
        /// BindingEx, leaves the original binding in place.
        /// </summary>
        private void NumericTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ConverterValue converterValue = new ConverterValue();
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, XamNumericEditor.ValueProperty);
                if (bindingExpression != null)
                {
                    String xaml = XamlWriter.Save(bindingExpression.ParentBinding);
                    StringReader stringReader = new StringReader(xaml);
                    XmlReader xmlReader = XmlReader.Create(stringReader);
                    Object BindingObject = XamlReader.Load(xmlReader);
                    if (BindingObject != null)
                    {
                        BindingEx binding = (BindingEx)BindingObject;
                        if (binding != null)
                        {
                            binding.Converter = converterValue;
                            this.SetBinding(ValueProperty, binding);
                        }
                    }
                }
            }
            catch
            {
            }
            // IsFocus lets markup ask for this editor to take focus as soon as it is loaded.
            if (IsFocus) this.Focus();
        }

        protected override void OnEditModeEnded(EditModeEndedEventArgs args) //Event gọi khi End Editmode
        {
            // Zero is written before the base call, so the edit ends with 0 instead of null. In a
            // grid cell the cell value is set, otherwise the editor's own Value.
            if (String.IsNullOrEmpty(Text))
            {
                var cellValuePresenter = ControlFunction.GetCellValuePresenter(this);
                if (cellValuePresenter != null) cellValuePresenter.Value = 0;
                else Value = 0;
            }
            base.OnEditModeEnded(args);
        }

        protected override void OnEditModeStarted(EditModeStartedEventArgs args)  //Event gọi khi Start Editmode
        {
            // The caret move is queued at Background priority so it runs after the editor's own
            // edit-mode selection work. It applies only on F2 or when nothing is selected.
            if (Keyboard.IsKeyDown(Key.F2) || SelectionLength == 0) 
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                // The integer-only case is a Format with no '.' or a mask whose
                                // fraction digits parse to 0, and it puts the caret at the end.
                                // For "{double:-14.2}" the text between '.' and '}' is "2", so the
                                // else branch runs.
                                if ((Format != null && !Format.Contains(".")) || (Mask.Contains(".") && Convert.ToDecimal(Mask.Substring(Mask.IndexOf('.') + 1, Mask.IndexOf('}') - Mask.IndexOf('.') - 1)) == 0))
                                {
                                    SelectionStart = TextLength;
                                }
                                else
                                {
                                    int currLenOfNumDeciSep = Text.IndexOf(NumberDecimalSeparator);
                                    if (currLenOfNumDeciSep != -1)
                                    {
                                        // Example: "1,234.50" has the separator at index 5 and
                                        // length 8, giving 3, so SelectionStart becomes 8 - 3 = 5,
                                        // just before the separator.
                                        currLenOfNumDeciSep = Text.Length - currLenOfNumDeciSep;
                                        SelectionStart = TextLength - currLenOfNumDeciSep;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // This runs even when the parse above throws, so no text is left
                            // selected.
                            SelectionLength = 0;
                        }));
            }
            base.OnEditModeStarted(args);
        }

        #region Public Members 

        /// <summary>
        /// Value is read through its string form, so a null or unparsable Value reads as 0.
        /// </summary>
        public decimal nValue
        {
            get
            {
                decimal temp = 0;
                if (Value != null)
                    decimal.TryParse(Value.ToString(), out temp);
                return temp;
            }
            set
            {
                Value = value;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Only an unshifted OemPlus opens the calculator, and only while the editor is
            // editable and the popup still exists. Its text box is cleared and focused.
            if (e.Key == Key.OemPlus && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !IsReadOnly && popup != null)
            {
                popup.txt.Text = String.Empty;
                popup.IsOpen = true;
                popup.txt.Focus();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || 
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // For integer-only formats with a value of 0, everything is selected so the typed
                // digit replaces the zero instead of being added to it.
                if ((Format != null && !Format.Contains(".")) || (Mask.Contains(".") && Convert.ToDecimal(Mask.Substring(Mask.IndexOf('.') + 1, Mask.IndexOf('}') - Mask.IndexOf('.') - 1)) == 0))
                {
                    if (nValue == 0)
                    {
                        SelectAll();
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is marked handled before the base call, so it does not bubble on to parent
            // elements such as a grid.
            e.Handled = e.Key == Key.Escape;
            base.OnKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (popup != null)
            {
                if (!popup.IsFocusWithin)
                {
                    popup.IsOpen = false;
                }
            }
        }

        public string NumberGroupSeparator
        {
            get { return (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberGroupSeparator; }
            set
            {
                if (value.Equals(""))
                {
                    // An empty group separator is stored as a single space.
                    value = " ";
                }

                (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberGroupSeparator = value;
            }
        }

        public string NumberDecimalSeparator
        {
            get { return (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberDecimalSeparator; }
            set
            {
                // An empty decimal separator is rejected; OnEditModeStarted searches the text for
                // this separator.
                if (value.Equals(""))
                    throw new ArgumentNullException("The value cannot empty.", new Exception());
                (FormatProvider as System.Globalization.CultureInfo).NumberFormat.NumberDecimalSeparator = value;
            }
        }
        #endregion

        #region Public Readonly
        /// <summary>
        /// Defaults to false; NumericTextBox_Loaded reads it to decide whether to take focus.
        /// </summary>
        public static readonly DependencyProperty IsFocusProperty = DependencyProperty.Register("IsFocus", typeof(bool), typeof(NumericTextBox), new UIPropertyMetadata(false));
        #endregion

        #region Public Properties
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
        #endregion

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Records the value at focus time so callers can compare it with the value after
            // editing.
            if (Value != null) OldValue = nValue;
            base.OnGotFocus(e);
        }
    }
}
