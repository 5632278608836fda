/*
 * Provides a popup calculator attached to a numeric input. Keys typed into txt are filtered in
 * txt_KeyDown, and the on-screen buttons are turned into synthesized keystrokes so they pass the
 * same filter. Return either evaluates the expression with the shared ExpressionCalculator or,
 * once the text is a plain decimal, writes the rounded number back to the PlacementTarget. The
 * target is used as a NumericTextBox, possibly hosted in an Infragistics grid cell: its Mask sets
 * the rounding and its separators drive txt_TextChanged. Popup_Unloaded releases the content and
 * the calculator unless focus went to a tab item, a tab control or a changed tab.
 */
#pragma warning disable 1591

namespace JalroTra
{
    using Infragistics.Windows.DataPresenter;
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using JalroTra.ControlLib;
    using SmErrorLib;

    public partial class PopupCalculator : Popup
    {
        /// <summary>
        /// True when the element holding keyboard focus is related to Grd as judged by
        /// ControlFunction.IsRelated; it is computed from current focus on each read.
        /// </summary>
        public bool IsFocusWithin
        {
            get { return ControlFunction.IsRelated(Grd, Keyboard.FocusedElement as DependencyObject); }
        }

        /// <summary>
        /// Registered with a default of false; the IsFocusWithin getter above does not read this
        /// property, so the two values can differ.
        /// </summary>
        public static readonly DependencyProperty IsFocusWithinProperty = DependencyProperty.Register("IsFocusWithin",
            typeof(bool), typeof(PopupCalculator), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Shared evaluator used only by the Return path of txt_KeyDown; Popup_Unloaded sets it to
        /// null.
        /// </summary>
        private ExpressionCalculator cal = new ExpressionCalculator();
        /// <summary>
        /// Constructor 
        /// </summary>
        public PopupCalculator()
        {
            InitializeComponent();     
        }         

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Because the test is negated, permitted keys skip the block and reach txt
                // unhandled: unshifted digits, numpad digits and operators, Back, Decimal,
                // unshifted OemMinus, OemPeriod and Oem2, and shifted OemPlus, D8, D9, D0 and D6.
                // The Oem and shifted checks read the current keyboard state rather than e.Key.
                // Every other key, Return and Escape included, enters the block.
                if (!((e.Key >= Key.D0 && e.Key <=Key.D9 && (!Keyboard.IsKeyDown(Key.LeftShift)&&!Keyboard.IsKeyDown(Key.RightShift)))
                    || (e.Key>=Key.NumPad0 && e.Key <= Key.NumPad9)
                    || e.Key==Key.Divide || e.Key==Key.Multiply || e.Key==Key.Subtract || e.Key==Key.Add
                    || e.Key==Key.Back || e.Key==Key.Decimal
                    || (Keyboard.IsKeyDown(Key.OemMinus) && (!Keyboard.IsKeyDown(Key.LeftShift)&&!Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.OemPeriod) && (!Keyboard.IsKeyDown(Key.LeftShift)&&!Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.Oem2) && (!Keyboard.IsKeyDown(Key.LeftShift)&&!Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.OemPlus) && (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D8) && (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D9) && (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D0) && (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D6) && (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift)))
                    ))
                {
                    if(e.Key==Key.Return)
                    {
                        decimal value = 0;
                        // Text that already parses as a decimal is committed to the target;
                        // anything else is treated as an expression. So pressing Return on 2+3
                        // first replaces the text with the calculator's result, and a second
                        // Return commits 5.
                        if(!decimal.TryParse(txt.Text, out value))
                        {
                            string result= cal.CalculateExpression(txt.Text);
                            // Only the exact string Missing operand counts as an error; any other
                            // result string is written back into txt as it is.
                            if(result.Equals("Missing operand"))
                            {
                                // The popup is closed while the modal message box is shown, then
                                // reopened with focus back in txt so the user can correct the
                                // expression.
                                this.IsOpen= false;                      
                                MessageBox.Show("Phép toán không hợp lệ","FK11.Net",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                                this.IsOpen = true;
                                txt.Focus();
                            }
                            else
                            {
                                txt.Text = result;
                            }
                        }
                        else
                        {
                            if (PlacementTarget != null)
                            {
                                // Focus moves to the target first and the write is queued at Input
                                // priority, so it runs after this handler has returned and after
                                // the popup below has closed.
                                this.PlacementTarget.Focus();
                                Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate()
                                {
                                    NumericTextBox numTextBox = PlacementTarget as NumericTextBox;
                                    CellValuePresenter cvPre = ControlFunction.GetCellValuePresenter(numTextBox);
                                    int result = 0;
                                    string mask = numTextBox.Mask;
                                    // Decimal places come from the single character after the
                                    // first dot in the mask: a 2 there rounds 3.14159 to 3.14. If
                                    // the mask has no dot, IndexOf gives -1 and the first
                                    // character is read instead. A non-digit leaves result at 0,
                                    // so 2.5 rounds away from zero to 3.
                                    int.TryParse(mask.Substring(mask.IndexOf(".") + 1, 1), out result);
                                    if (cvPre != null)
                                    {
                                        // Inside a grid cell an F2 keystroke is sent before the
                                        // presenter's Value is set; outside a grid the
                                        // NumericTextBox receives the value directly.
                                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                        cvPre.Value = Math.Round(value, result, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        numTextBox.Value = Math.Round(value, result, MidpointRounding.AwayFromZero);
                                    }
                                });
                            }
                            //close the popup
                            this.IsOpen = false;
                        }
                        // Return is marked handled on every path, so txt never processes it
                        // itself.
                        e.Handled = true;
                    }
                    else if (e.Key==Key.Escape)
                    {
                        //focus into target
                        if (this.PlacementTarget != null)
                            this.PlacementTarget.Focus();
                        //close the popup
                        this.IsOpen = false;
                        e.Handled = true;
                    }
                    else
                    {
                        // Any key outside the permitted set other than Return and Escape is
                        // swallowed here and never reaches txt.
                        e.Handled=true;
                    }
                }
            }
            catch(Exception ex)
            {
                // This catch covers only the synchronous part of the handler; the queued delegate
                // runs later on the dispatcher, outside it.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.txt.IsFocused && this.PlacementTarget != null)
                {
                    NumericTextBox numTextBox = PlacementTarget as NumericTextBox;
                    // Group separators are turned into decimal separators as the user types. With
                    // a ',' group separator and a '.' decimal separator, 1,5 becomes 1.5. The
                    // IsFocused guard limits this to text changes made while txt has focus.
                    this.txt.Text = this.txt.Text.Replace(numTextBox.NumberGroupSeparator, numTextBox.NumberDecimalSeparator);
                    //to force the cursor forward
                    this.txt.SelectionStart = this.txt.Text.Length;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void BtnCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //focus into the textbox (first line in Flaot Calculator) before sending any key
                this.txt.Focus();
                // The key mapping is queued at Input priority so it runs after txt has taken
                // focus. The synthesized keystrokes then pass through txt_KeyDown like typed ones,
                // so BtnEqual's Return triggers evaluation or commit. BtnC clears txt directly,
                // and a button name not listed does nothing.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate ()
                {
                Button btn= sender as Button;
                if(btn.Name.Equals("BtnNum0"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D0);
                else if(	btn.Name.Equals("BtnNum1"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D1);
                else if(	btn.Name.Equals("BtnNum2"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D2);
                else if(	btn.Name.Equals("BtnNum3"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D3);
                else if(	btn.Name.Equals("BtnNum4"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D4);
                else if(	btn.Name.Equals("BtnNum5"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D5);
                else if(	btn.Name.Equals("BtnNum6"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D6);
                else if(	btn.Name.Equals("BtnNum7"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D7);
                else if(	btn.Name.Equals("BtnNum8"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D8);
                else if(	btn.Name.Equals("BtnNum9"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D9);
                else if(	btn.Name.Equals("BtnDel"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Decimal);
                else if(	btn.Name.Equals("BtnPlus"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Add);
                else if(	btn.Name.Equals("BtnDivide"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Subtract);
                else if(	btn.Name.Equals("BtnMultiplication"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Multiply);
                else if(	btn.Name.Equals("BtnDivision"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Divide);
                else if(	btn.Name.Equals("BtnxPow2"))
                {
                    // Shift with D6 followed by D2 enters a caret and a 2, and both keys pass the
                    // filter in txt_KeyDown.
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.D6);
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.D2);
                }
                else if(	btn.Name.Equals("BtnxPowy"))
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.D6);
                else if(	btn.Name.Equals("BtnEqual"))
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
                else if(btn.Name.Equals("BtnOBlanket"))
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.D9);
                else if(	btn.Name.Equals("BtnCBlanket"))
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.D0);
                else if(	btn.Name.Equals("BtnC"))
                    this.txt.Text=string.Empty;
                });
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Popup_Unloaded(object sender, RoutedEventArgs e)
        {
            // Teardown is skipped when nothing has focus, when the focused element's type name is
            // TabItemEx, or when focus is inside a XamTabControl; in those cases the popup keeps
            // its content.
            if(Keyboard.FocusedElement!=null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx")
                && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl))==null)
            {
                // For a target inside a grid cell, the tab check is made on the cell's
                // DataPresenter; otherwise it is made on the target itself. If a tab change is
                // reported, the content is kept.
                CellValuePresenter cvPres= ControlFunction.GetCellValuePresenter(this.PlacementTarget);
                if(cvPres!=null)
                {
                    if(ControlFunction.IsTabChanged(cvPres.DataPresenter))
                        return;
                }
                else if(ControlFunction.IsTabChanged(PlacementTarget as FrameworkElement))
                    return;
                try
                {
                    // Detaching Child leaves the popup without content, and cal stays null for any
                    // later expression evaluation in txt_KeyDown.
                    this.Child=null;
                    cal = null;      
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
        }
    }
}
#pragma warning restore 1591
