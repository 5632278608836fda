/*
 * Code-behind for a popup calculator tied to a numeric text box or grid cell through
 * PlacementTarget. Keystrokes in txt are filtered down to digits, operators, parentheses and
 * editing keys, and the on-screen buttons feed the same path by simulating key presses through
 * WinAPISenkey. Enter either evaluates the typed expression with the ExpressionCalculator field
 * and shows the result in txt, or, when txt already holds a plain number, rounds it to the
 * target's mask and writes it into the target or its grid cell before closing. Escape returns
 * focus and closes; unloading can release the child content and the calculator, depending on focus
 * and on ControlFunction.IsTabChanged. Handler exceptions are logged through
 * ErrorLog.CatchMessage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;
using SmErrorLib;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for PopupCalculator.xaml
    /// </summary>
    public partial class PopupCalculator : Popup
    {

        #region FocusWithin DependencyProperty

        public static readonly DependencyProperty IsFocusWithinProperty =
            DependencyProperty.Register("IsFocusWithin"
            , typeof(bool)
            , typeof(PopupCalculator)
            , new UIPropertyMetadata(false));

        /// <summary>
        /// Computed on each read from Grd and Keyboard.FocusedElement through
        /// ControlFunction.IsRelated instead of GetValue, so GetValue or a binding on
        /// IsFocusWithinProperty sees only the registered default false.
        /// </summary>
        public bool IsFocusWithin
        {
            get
            {
                return ControlFunction.IsRelated(this.Grd, Keyboard.FocusedElement as DependencyObject);
            }
        }

        #endregion



        public PopupCalculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Evaluator used by Enter; Popup_Unloaded sets it to null.
        /// </summary>
        ExpressionCalculator cal = new ExpressionCalculator();

        #region Event

        /// <summary>
        /// Key filter and command handler for txt. Keys that type expression characters return
        /// without setting Handled, so the text box inserts them; Enter and Escape act on the
        /// popup; every other key is swallowed. Enter works in two steps: "2+3" then Enter shows
        /// "5", and a second Enter commits 5 to the target.
        /// </summary>
        private void txt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {

                // Top-row digits count only without Shift, since Shift turns them into symbols;
                // numpad digits, numpad operators, Decimal and Backspace always pass.
                if (((e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4
                    || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9)
                    && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    || e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.NumPad2 || e.Key == Key.NumPad3 || e.Key == Key.NumPad4
                    || e.Key == Key.NumPad5 || e.Key == Key.NumPad6 || e.Key == Key.NumPad7 || e.Key == Key.NumPad8 || e.Key == Key.NumPad9
                    || e.Key == Key.Divide || e.Key == Key.Multiply || e.Key == Key.Subtract || e.Key == Key.Add || e.Key == Key.Back || e.Key == Key.Decimal)
                {
                    return;
                }

                // Checks physical key state rather than e.Key: on a US layout these are "-", "."
                // and "/" without Shift, and "+", "*", "(", ")" and "^" with Shift.
                if ((Keyboard.IsKeyDown(Key.OemMinus) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    || (Keyboard.IsKeyDown(Key.OemPeriod) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    || (Keyboard.IsKeyDown(Key.Oem2) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    || (Keyboard.IsKeyDown(Key.OemPlus) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D8) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D9) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D0) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyDown(Key.D6) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))))
                {
                    return;
                }


                if (e.Key == Key.Return)
                {
                    string sCalc;
                    decimal value = 0;
                    // A plain number means the expression is already evaluated, so Enter commits
                    // it; anything else goes to the calculator. An error result such as
                    // "#UNDEFINE" stays in txt, and the next Enter turns it into "Missing operand"
                    // because it is no valid token.
                    if (!decimal.TryParse(this.txt.Text, out value))
                    {
                        sCalc = cal.CalculateExpression(this.txt.Text);

                        if (sCalc.Equals("Missing operand"))
                        {
                            // The popup is closed while the modal message box is shown and
                            // reopened afterwards with focus back in txt.
                            this.IsOpen = false;
                            MessageBox.Show("Phép toán không hợp lệ", "FK11.Net", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.IsOpen = true;
                            this.txt.Focus();
                        }
                        else
                            this.txt.Text = sCalc;
                    }
                    else
                    {
                        if (this.PlacementTarget != null)
                        {
                            this.PlacementTarget.Focus();
                            // Focus returns to the target first; the write is deferred to
                            // ContextIdle so it runs after that focus change has been processed
                            // and after IsOpen is set to false below.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                            {
                                var target = this.PlacementTarget as NumericTextBox;
                                CellValuePresenter cellValuePresenter = ControlFunction.GetCellValuePresenter(target);
                                int round = 0;
                                string mask = target.Mask;
                                // The number of decimal places is the single character after the
                                // first "." in the mask: a "2" there gives 2 places, so 1.235
                                // becomes 1.24 with AwayFromZero; a non-digit leaves round at 0,
                                // and a mask without "." reads its first character.
                                int.TryParse(mask.Substring(mask.IndexOf(".") + 1, 1), out round);
                                if (cellValuePresenter == null)
                                {
                                    target.Value = Math.Round(value, round, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    // For a target inside a grid cell, F2 is sent through
                                    // WinAPISenkey before the value is assigned to the
                                    // CellValuePresenter.
                                    WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.F2);
                                    cellValuePresenter.Value = Math.Round(value, round, MidpointRounding.AwayFromZero);
                                }
                            }));
                        }


                        // Closes at once; the deferred write above runs later on the dispatcher.
                        this.IsOpen = false;

                    }

                    e.Handled = true;

                }
                else if (e.Key == Key.Escape)
                {
                    if (this.PlacementTarget != null)
                        this.PlacementTarget.Focus();


                    this.IsOpen = false;
                    e.Handled = true;
                }
                else
                {
                    // Every other key is marked handled, so txt never receives letters or other
                    // symbols.
                    e.Handled = true;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged and not rethrown, so a failure leaves the popup in
                // whatever state it had reached.
                SmErrorLib.ErrorLog.CatchMessage(Ex);
            }
        }

        /// <summary>
        /// While the user types, the target's group separator is replaced with its decimal
        /// separator, so with "," as group and "." as decimal separator "1,5" becomes "1.5"; the
        /// caret is then put back at the end of the reassigned text.
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only edits made while txt has focus are rewritten, and only when there is a
                // target to read the separators from.
                if (this.txt.IsFocused && this.PlacementTarget != null)
                {
                    NumericTextBox target = this.PlacementTarget as NumericTextBox;
                    this.txt.Text = this.txt.Text.Replace(target.NumberGroupSeparator, target.NumberDecimalSeparator);
                    this.txt.SelectionStart = this.txt.Text.Length;
                }

            }
            catch (Exception Ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(Ex);
            }
        }

        /// <summary>
        /// Shared Click handler for the keypad buttons; it maps the button's Name to a simulated
        /// key press, so button input goes through the same txt_KeyDown filter and Enter logic as
        /// the keyboard.
        /// </summary>
        private void BtnCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var senderBtnCommand = sender as System.Windows.Controls.Button;

                this.txt.Focus();
                // Key presses go to the focused element, so sending waits at ContextIdle priority
                // until txt.Focus has been processed.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                {
                    if (senderBtnCommand.Name.Equals("BtnNum0"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D0);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum1"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D1);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum2"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D2);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum3"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D3);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum4"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D4);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum5"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D5);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum6"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D6);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum7"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D7);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum8"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D8);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnNum9"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D9);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnDel"))
                    {
                        // BtnDel sends the numpad Decimal key.
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Decimal);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnPlus"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Add);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnDivide"))
                    {
                        // BtnDivide sends Subtract.
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Subtract);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnMultiplication"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Multiply);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnDivision"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Divide);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnxPow2"))
                    {
                        // Shift+D6 passes the Shift check in txt_KeyDown, and with D2 after it
                        // this appends "^2" on a US layout.
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.Shift, System.Windows.Input.Key.D6);
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.D2);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnxPowy"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.Shift, System.Windows.Input.Key.D6);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnEqual"))
                    {
                        // Return triggers the same two-step Enter handling as the keyboard.
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Return);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnOBlanket"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.Shift, System.Windows.Input.Key.D9);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnCBlanket"))
                    {
                        WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.Shift, System.Windows.Input.Key.D0);
                    }
                    else if (senderBtnCommand.Name.Equals("BtnC"))
                    {
                        // C sets Text directly instead of simulating a key.
                        this.txt.Text = string.Empty;
                    }

                }));
            }
            catch (Exception Ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(Ex);
            }
        }

        #endregion

        #region CloseChildPopup

        /// <summary>
        /// Releases the popup's Child and the calculator on unload, but only if some element has
        /// focus, its type is not named TabItemEx, ControlFunction.GetParentControl finds no
        /// XamTabControl above it, and ControlFunction.IsTabChanged returns false for the target
        /// cell's DataPresenter, or for the target itself when it is not in a cell.
        /// </summary>
        private void Popup_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement != null
                && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx")
                && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(Infragistics.Windows.Controls.XamTabControl)) == null)
            {
                var cellValuePresenter = ControlFunction.GetCellValuePresenter(this.PlacementTarget);
                if (cellValuePresenter != null)
                {
                    if (ControlFunction.IsTabChanged(cellValuePresenter.DataPresenter))
                        return;
                }
                else
                {
                    if (ControlFunction.IsTabChanged(this.PlacementTarget as FrameworkElement))
                        return;
                }

                try
                {
                    // After this the popup has no content and cal is null for this instance.
                    this.Child = null;
                    cal = null;
                }
                catch (Exception Ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(Ex);
                }
            }
        }

        #endregion

    }
}
