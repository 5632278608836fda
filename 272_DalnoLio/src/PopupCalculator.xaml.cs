/*
 * A WPF popup calculator attached to a NumericTextBox. The user builds an arithmetic expression in
 * txt from the keyboard or from on-screen buttons. The first Enter replaces the expression with
 * its result, and a second Enter, once txt holds a plain decimal, writes the rounded value into
 * the target or its grid cell. ExpressionCalculator evaluates the text in four stages run in order
 * by CalculateExpression: CreateExpr splits it into tokens, CheckExpr validates them, GenBalanExpr
 * turns infix into postfix with a stack, and CalculatingBalan folds the postfix through Cal. The
 * stages pass string tokens in ArrayLists and share only the sOperator lookup string.
 */
using System;
using System.Globalization;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DalnoLio.ControlLib;
using SmErrorLib;
using SysLib;
using static SmErrorLib.ErrorLog;

namespace DalnoLio
{
    /// <summary>
    /// PopupCalculator.xaml 的互動邏輯
    /// </summary>
    public partial class PopupCalculator : Popup
    {
        /// <summary>
        /// return true : the Keyboard focus or child has keyboard focus.
        /// else false : not has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty IsFocusWithinProperty = DependencyProperty.Register("IsFocusWithin", typeof(bool), typeof(PopupCalculator), new UIPropertyMetadata(false));
        /// <summary>
        /// Computed on each read from whether the currently focused element is related to Grd; the
        /// registered dependency property's stored value is not consulted.
        /// </summary>
        public bool IsFocusWithin { get { return ControlFunction.IsRelated(Grd, Keyboard.FocusedElement as DependencyObject); } }
        /// <summary>
        /// One calculator instance is reused for every evaluation; Popup_Unloaded sets it to null.
        /// </summary>
        private ExpressionCalculator cal = new ExpressionCalculator();

        /// <summary>
        /// Clicking outside closes the popup because StaysOpen is false, and placement above or
        /// below the target is decided by placePopup.
        /// </summary>
        public PopupCalculator() {
            InitializeComponent();
            StaysOpen = false;
            CustomPopupPlacementCallback = placePopup;
        }
        protected override void OnLostFocus(RoutedEventArgs e) {
            // Focus moving between txt and the buttons inside Grd keeps the popup open; only focus
            // leaving Grd closes it.
            if (!IsFocusWithin) IsOpen = false;
            base.OnLostFocus(e);
        }

        #region PlacePopup算位置
        /// <summary>
        /// Opens below the target unless the element's distance from the screen top plus two of its
        /// heights exceeds the primary screen height; then it opens above. Example: screen 1080,
        /// |p.Y| 900, height 100 gives 1100 &gt; 1080, so it goes above.
        /// </summary>
        private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset) {
            double ScreenHeight = SystemParameters.PrimaryScreenHeight;
            Point p = this.PointFromScreen(new Point(0, 0));
            // PointFromScreen(0,0) returns the negated screen position of this element, so its
            // absolute Y is the distance from the top of the screen.
            double x = Math.Abs(p.Y) + this.ActualHeight + this.ActualHeight;

            if (x > ScreenHeight) {
                return new CustomPopupPlacement[] {
                    new CustomPopupPlacement(new Point(0.01 - offset.X, -this.ActualHeight - offset.Y), PopupPrimaryAxis.Horizontal)
                };
            } else return new CustomPopupPlacement[] {
                    new CustomPopupPlacement(new Point(0.01 - offset.X, this.ActualHeight - offset.Y), PopupPrimaryAxis.None)
            };
        }
        #endregion

        #region Input Event
        /// <summary>
        /// Keys accepted as expression input are left unhandled so txt inserts them. Return and
        /// Escape are acted on, and every other key is marked handled, which blocks it.
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e) {
            try {
                // Unshifted digits, numpad digits, Backspace and numpad operators pass. The later
                // branches check the held key state for unshifted -, . and /, and for Shift with
                // =, 8, 9, 0 and 6, which give + * ( ) ^ on a US layout.
                if ((e.Key >= Key.D0 && e.Key <= Key.D9 && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) ||
                   (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back || e.Key == Key.Divide || e.Key == Key.Multiply || e.Key == Key.Subtract || e.Key == Key.Add || e.Key == Key.Decimal) { }
                else if (Keyboard.IsKeyDown(Key.OemMinus) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) { }
                else if (Keyboard.IsKeyDown(Key.OemPeriod) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) { }
                else if (Keyboard.IsKeyDown(Key.Oem2) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) { }
                else if (Keyboard.IsKeyDown(Key.OemPlus) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) { }
                else if (Keyboard.IsKeyDown(Key.D8) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) { }
                else if (Keyboard.IsKeyDown(Key.D9) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) { }
                else if (Keyboard.IsKeyDown(Key.D0) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) { }
                else if (Keyboard.IsKeyDown(Key.D6) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) { }
                else if (e.Key == Key.Return) {
                    decimal result = 0;
                    // Text that already parses as a decimal is committed to the target; anything
                    // else is evaluated and the result is shown in txt, so "2+3" then Enter shows
                    // "5", and a second Enter commits 5.
                    if (!decimal.TryParse(txt.Text, out result)) {
                        // Division by zero returns "#UNDEFINE", which lands in txt; a later Enter
                        // evaluates that text and gets "Missing operand".
                        string i = cal.CalculateExpression(txt.Text);
                        if (i.Equals("Missing operand")) {
                            // The popup is closed while the modal message box is up and reopened
                            // afterwards, with focus returned to txt so typing can continue.
                            IsOpen = false;
                            MessageBox.Show("Phép toán không hợp lệ", Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            IsOpen = true;
                            txt.Focus();
                        } else txt.Text = i;
                    } else {
                        if (PlacementTarget != null) {
                            PlacementTarget.Focus();
                            // The write is deferred to Background priority so it runs after the
                            // target has taken focus; by then the popup has already been closed
                            // below.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                                var mtb = PlacementTarget as NumericTextBox;
                                var cvp = ControlFunction.GetCellValuePresenter(mtb);
                                // The digit right after the first "." in the mask gives the
                                // decimal places; with no "." idx is -1 and the mask's first
                                // character is tried instead, and a failed parse leaves 0.
                                int decimals = 0, idx = mtb.Mask.IndexOf(".");
                                int.TryParse(mtb.Mask.Substring(idx + 1, 1), out decimals);

                                // Example: 2 decimals and 3.455 gives 3.46; with 0 decimals 2.5
                                // gives 3 because midpoints round away from zero.
                                if (cvp == null) mtb.Value = Math.Round(result, decimals, MidpointRounding.AwayFromZero);
                                else {
                                    // When the target sits in a grid cell, an F2 keystroke is sent
                                    // before the value is assigned through the CellValuePresenter
                                    // rather than the text box.
                                    Win32.SendKey(ModifierKeys.None, Key.F2);
                                    cvp.Value = Math.Round(result, decimals, MidpointRounding.AwayFromZero);
                                }
                            }));
                        }
                        IsOpen = false;
                    }
                    // Handling Return keeps the key from reaching the target or grid after the
                    // popup closes.
                    e.Handled = true;
                } else if (e.Key == Key.Escape) {
                    // Escape discards the expression, returns focus to the target and closes the
                    // popup.
                    if (PlacementTarget != null) PlacementTarget.Focus();
                    IsOpen = false;
                    e.Handled = true;
                } else e.Handled = true;
            } catch (Exception ex) {
                CatchMessage(ex);
            }
        }
        /// <summary>
        /// Only while txt has focus, every target group separator typed is turned into the target's
        /// decimal separator; with "," and "." respectively, typing "1,5" gives "1.5".
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                if (txt.IsFocused && PlacementTarget != null) {
                    var mtb = PlacementTarget as NumericTextBox;
                    txt.Text = txt.Text.Replace(mtb.NumberGroupSeparator, mtb.NumberDecimalSeparator);
                    // Assigning Text moves the caret, so it is put back at the end for further
                    // typing.
                    txt.SelectionStart = txt.Text.Length;
                }
            } catch (Exception ex) {
                CatchMessage(ex);
            }
        }
        /// <summary>
        /// Each button is turned into a synthesized keystroke into txt, so button input passes
        /// through the same txt_KeyDown filter and Enter logic as typed input.
        /// </summary>
        private void BtnCommand_Click(object sender, RoutedEventArgs e) {
            try {
                // txt must hold focus before the keystroke is sent; the dispatch at Background
                // priority lets that focus change complete first.
                txt.Focus();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    var btn = sender as Button;
                    // Buttons are matched by their XAML Name. BtnxPow2 sends Shift+6 then 2,
                    // producing "^2", while BtnC clears txt directly without a keystroke.
                    if (btn.Name.Equals("BtnNum0")) Win32.SendKey(ModifierKeys.None, Key.D0);
                    else if (btn.Name.Equals("BtnNum1")) Win32.SendKey(ModifierKeys.None, Key.D1);
                    else if (btn.Name.Equals("BtnNum2")) Win32.SendKey(ModifierKeys.None, Key.D2);
                    else if (btn.Name.Equals("BtnNum3")) Win32.SendKey(ModifierKeys.None, Key.D3);
                    else if (btn.Name.Equals("BtnNum4")) Win32.SendKey(ModifierKeys.None, Key.D4);
                    else if (btn.Name.Equals("BtnNum5")) Win32.SendKey(ModifierKeys.None, Key.D5);
                    else if (btn.Name.Equals("BtnNum6")) Win32.SendKey(ModifierKeys.None, Key.D6);
                    else if (btn.Name.Equals("BtnNum7")) Win32.SendKey(ModifierKeys.None, Key.D7);
                    else if (btn.Name.Equals("BtnNum8")) Win32.SendKey(ModifierKeys.None, Key.D8);
                    else if (btn.Name.Equals("BtnNum9")) Win32.SendKey(ModifierKeys.None, Key.D9);
                    else if (btn.Name.Equals("BtnDel")) Win32.SendKey(ModifierKeys.None, Key.Decimal);
                    else if (btn.Name.Equals("BtnPlus")) Win32.SendKey(ModifierKeys.None, Key.Add);
                    else if (btn.Name.Equals("BtnDivide")) Win32.SendKey(ModifierKeys.None, Key.Subtract);
                    else if (btn.Name.Equals("BtnMultiplication")) Win32.SendKey(ModifierKeys.None, Key.Multiply);
                    else if (btn.Name.Equals("BtnDivision")) Win32.SendKey(ModifierKeys.None, Key.Divide);
                    else if (btn.Name.Equals("BtnxPow2")) { Win32.SendKey(ModifierKeys.Shift, Key.D6); Win32.SendKey(ModifierKeys.None, Key.D2); }
                    else if (btn.Name.Equals("BtnxPowy")) Win32.SendKey(ModifierKeys.Shift, Key.D6);
                    else if (btn.Name.Equals("BtnEqual")) Win32.SendKey(ModifierKeys.None, Key.Return);
                    else if (btn.Name.Equals("BtnOBlanket")) Win32.SendKey(ModifierKeys.Shift, Key.D9);
                    else if (btn.Name.Equals("BtnCBlanket")) Win32.SendKey(ModifierKeys.Shift, Key.D0);
                    else if (btn.Name.Equals("BtnC")) txt.Text = string.Empty;
                }));
            } catch (Exception ex) {
                CatchMessage(ex);
            }
        }
        private void Popup_Unloaded(object sender, RoutedEventArgs e) {
            // Cleanup happens only when focus has moved to an element that is neither a TabItemEx
            // nor inside a XamTabControl.
            if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx") && ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) == null) {
                // For a target inside a grid cell the tab check is made on the cell's
                // DataPresenter; otherwise it is made on the target itself, and a true result
                // leaves the popup intact.
                var cvp = ControlFunction.GetCellValuePresenter(PlacementTarget);
                if (cvp != null) {
                    if (ControlFunction.IsTabChanged(cvp.DataPresenter)) return;
                }
                else {
                    if (ControlFunction.IsTabChanged(PlacementTarget as FrameworkElement)) return;
                }

                try {
                    // Detaches the calculator's content and drops the calculator instance after
                    // the popup is unloaded.
                    base.Child = null;
                    this.cal = null;
                }
                catch (Exception ex) {
                    CatchMessage(ex);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Evaluates an infix expression of decimals, + - * / ^ and parentheses, and returns the result
    /// as text, "#UNDEFINE" for division by zero, or "Missing operand" when validation fails.
    /// </summary>
    public class ExpressionCalculator
    {
        /// <summary>
        /// Used as a membership lookup through IndexOf; operator precedence is encoded in
        /// GenBalanExpr, not in this order.
        /// </summary>
        private string sOperator = "+-*/^"; // 運算字串
        //' 傳入字串運算式 PExpr，解析後存入 objExpr 物件陣列
        public void CreateExpr(string pExpr, System.Collections.ArrayList objExpr) {
            // 去除運算式的所有空格
            string sExpr = pExpr.Replace(" ", "");
            // 若所輸入的字串第一位為運算子則運算式前補 "0"
            if (!(sOperator.IndexOf(sExpr.Substring(0, 1)) < 0)) sExpr = "0" + sExpr;

            // sChar accumulates the current number token until an operator or parenthesis ends it.
            string sChar = "";
            string sOldChar = null;
            short s;
            bool A;
            s = 0;
            while ((s <= sExpr.Length - 1)) {
                sOldChar = sExpr.Substring(s, 1);
                // ' 若是運算子且左括號
                switch (sOldChar)
                {
                    case "*":
                    case "/":
                    case "^":
                    case "+":
                    case "-":
                        {
                            // A is true when the operator starts a signed number: at the very
                            // start, or directly after "(" with no digits collected yet. Example:
                            // "(-3)" yields "(", "-3", ")".
                            A = false;
                            if (objExpr.Count == 0)
                            {
                                if (string.IsNullOrEmpty(sChar.Trim()))
                                    A = true;
                            }
                            else
                            {
                                // An operator after another operator is not merged as a sign:
                                // "2*-3" yields "2", "*", "-", "3", which CheckExpr then rejects.
                                if (string.IsNullOrEmpty(sChar.Trim()) & objExpr[objExpr.Count - 1].ToString() == "(")
                                    A = true;
                            }

                            if (A)
                            {
                                sChar += sOldChar;
                            }
                            else
                            {
                                // An operator ends any pending number token and is added as its
                                // own token.
                                if (!string.IsNullOrEmpty(sChar.Trim()))
                                    objExpr.Add(sChar);
                                objExpr.Add(sOldChar);
                                sChar = "";
                            }

                            break;
                        }

                    case "(":
                    case ")":
                        {
                            // Parentheses end the pending number and are always separate tokens.
                            if (!string.IsNullOrEmpty(sChar.Trim()))
                                objExpr.Add(sChar);
                            objExpr.Add(sOldChar);
                            sChar = "";
                            break;
                        }

                    case ",":
                    case ".":
                    default:
                        {
                            // Any run of other characters becomes one token; CheckExpr then
                            // checks that it is a number.
                            sChar += sOldChar;
                            break;
                        }
                }
                s += 1;
            }

            // The input has no trailing delimiter, so the last collected number is flushed here.
            if (!string.IsNullOrEmpty(sChar.Trim()))
                // ' 最後一組數值加到陣列
                objExpr.Add(sChar);
        }

        /// <summary>
        /// Validates the token list in one pass and keeps scanning after a failure, returning false
        /// if any rule broke. Each token is checked against the token before it (sOperatorBack).
        /// </summary>
        public bool CheckExpr(System.Collections.ArrayList objExpr) {
            bool CheckExpr = true;
            string sOperatorBack = "";
            string sThisCh = null;
            int iPar = 0;
            int iPar2 = 0;
            decimal dNum = 0;
            for (short sIdx = 0, loopTo = (short)(objExpr.Count - 1); sIdx <= loopTo; sIdx++)
            {
                sThisCh = (string)objExpr[sIdx];
                // A multi-character token starting with * / or ^ comes from merging after "(", as
                // "(*3" gives "*3"; only + and - may act as signs.
                if ("*/^".IndexOf(sThisCh.Substring(0, 1)) >= 0 & sThisCh.Length > 1)
                    CheckExpr = false;
                // Every token must be an operator, a parenthesis or parse as a decimal in the
                // current culture, so "1..2" or letters fail here.
                if ((sOperator + "()").IndexOf(sThisCh) < 0 && !decimal.TryParse(sThisCh, out dNum))
                    CheckExpr = false;
                iPar += sThisCh == "(" ? 1 : 0;
                iPar2 += sThisCh == ")" ? 1 : 0;
                // At any prefix more ")" than "(" means a close before its open, as in ")1(".
                if (iPar2 > iPar)
                    CheckExpr = false;
                if (sIdx > 0)
                {
                    switch (sThisCh)
                    {
                        case "+":
                        case "-":
                            {
                                // Two operators in a row fail, such as "2+-3"; a leading sign was
                                // already merged into the number by CreateExpr.
                                if (!(sOperator.IndexOf(sOperatorBack) < 0)) CheckExpr = false;
                                break;
                            }

                        case "*":
                        case "/":
                        case "^":
                            {
                                if (!(sOperator.IndexOf(sOperatorBack) < 0)) CheckExpr = false;
                                // * / and ^ also may not follow "(", so "(*" fails even when split
                                // into tokens.
                                if (sOperatorBack == "(") CheckExpr = false;
                                break;
                            }

                        case "(":
                            {
                                // "(" must follow an operator or another "(", so implicit
                                // multiplication such as "2(3)" fails.
                                if (sOperator.IndexOf(sOperatorBack) < 0 & sOperatorBack != "(") CheckExpr = false;
                                break;
                            }

                        case ")":
                            {
                                // ")" cannot follow an operator or "(", which rejects "(2+)" and
                                // "()".
                                if (!((sOperator + "(").IndexOf(sOperatorBack) < 0)) CheckExpr = false;
                                break;
                            }

                        case ",":
                        case ".":
                        default:
                            {
                                // A number directly after ")" fails, such as "(2)3".
                                if (sOperatorBack == ")") CheckExpr = false;
                                break;
                            }
                    }
                }

                sOperatorBack = sThisCh;
            }

            // A ")" before its "(" was rejected above; here the counts must match.
            if (!(iPar == iPar2))
                CheckExpr = false;
            // A trailing operator such as "2+" fails, because nothing would follow it as an
            // operand.
            if (!(sOperator.IndexOf((string)objExpr[objExpr.Count - 1]) < 0))
                CheckExpr = false;

            return CheckExpr;
        }

        // ' 中序排序轉後序運算式
        public void GenBalanExpr(System.Collections.ArrayList objOrgExpr, System.Collections.ArrayList objBalanExpr)
        {
            // Converts tokens to postfix with an operator stack. * / outrank + -, and ^ outranks
            // both. Example: "2+3*4" becomes 2 3 4 * +.
            short sIdx = 0;
            string sThisCh = null; // ' 目前的
            string sStackCh = null; // ' STACK 弄出來的
            // Holds pending operators and "(" markers; numbers go straight to the output list.
            var objStack = new System.Collections.Stack();
            sIdx = 0;
            while ((sIdx <= objOrgExpr.Count - 1))
            {
                sThisCh = (string)objOrgExpr[sIdx];
                switch (sThisCh)
                {
                    // ' 遇到左括號則堆疊
                    case "(":
                        {
                            objStack.Push(sThisCh);
                            break;
                        }
                    // ' 遇到右括號則出堆疊，直到遇到左括號從後序運算式弄出來
                    case ")":
                        {
                            // CheckExpr's balance check ensures a matching "(" is on the stack
                            // when ")" arrives.
                            sStackCh = (string)objStack.Pop();
                            // Operators above the "(" are emitted; the "(" itself is popped and
                            // discarded, so parentheses never reach the postfix list.
                            while (!string.IsNullOrEmpty(sStackCh.Trim()) & sStackCh != "(")
                            {
                                objBalanExpr.Add(sStackCh);
                                sStackCh = (string)objStack.Pop();
                            }

                            break;
                        }

                    case "+":
                    case "-":
                    {
                        // ' 堆疊有東西則判斷運算子優先權，否則加入堆疊中
                        if (objStack.Count > 0)
                        {
                            // ' 直到堆疊裡只有數字或是遇到左括號為止
                            while (!(sOperator.IndexOf((string)objStack.Peek()) < 0))
                            {
                                // + and - pop every stacked operator until "(" or an empty stack,
                                // since all have equal or higher precedence; "(" stops the loop
                                // because it is not in sOperator.
                                sStackCh = (string)objStack.Pop();
                                objBalanExpr.Add(sStackCh);
                                // Guards the next Peek, which would throw on an empty stack.
                                if (!(objStack.Count > 0))
                                {
                                    break;
                                }
                            }

                            objStack.Push(sThisCh);
                        }
                        else
                        {
                            objStack.Push(sThisCh);
                        }

                        break;
                    }

                    case "*":
                    case "/":
                    {
                        // ' 堆疊有東西則判斷運算子優先權，否則加入堆疊中
                        if (objStack.Count > 0)
                        {
                            // ' 若遇到 * / ^ 則取出，否則將 * / 放入堆疊
                            while (objStack.Count > 0 && !("*/^".IndexOf((string)objStack.Peek()) < 0))
                            {
                                // * and / pop stacked * / and ^ but stop at + - or "(", so
                                // "2+3*4/5" keeps + below until the end.
                                sStackCh = (string)objStack.Pop();
                                objBalanExpr.Add(sStackCh);
                            }
                            objStack.Push(sThisCh);
                        }
                        else
                        {
                            objStack.Push(sThisCh);
                        }
                        break;
                    }

                    case "^":
                    {
                        // ' 堆疊有東西則判斷運算子優先權，否則加入堆疊中
                        if (objStack.Count > 0)
                        {
                            // Only a ^ directly on top is popped before pushing, so "2^3^2" is
                            // evaluated as (2^3)^2 = 64.
                            if (!("^".IndexOf((string)objStack.Peek()) < 0))
                            {
                                sStackCh = (string)objStack.Pop();
                                objBalanExpr.Add(sStackCh);
                                objStack.Push(sThisCh);
                            }
                            else
                            {
                                objStack.Push(sThisCh);
                            }
                        }
                        else
                        {
                            objStack.Push(sThisCh);
                        }
                        break;
                    }

                    case ",":
                    case ".":
                    default:
                        // Anything else is a number token and is output immediately.
                        objBalanExpr.Add(sThisCh);
                        break;
                }

                sIdx += 1;
            }
            // ' 將所有都放入運算式後，將堆疊中剩下的符號取出加到後序運算式最後
            while ((objStack.Count > 0))
            {
                // Remaining operators are emitted in stack order, so the most recently pushed,
                // highest-precedence ones come first.
                sStackCh = (string)objStack.Pop();
                objBalanExpr.Add(sStackCh);
            }
        }

        /// <summary>
        /// Evaluates postfix with a stack of number strings. For 2 3 4 * +: 3 and 4 give "12", then
        /// 2 and 12 give "14".
        /// </summary>
        public string CalculatingBalan(System.Collections.ArrayList objBalan)
        {
            var objStack = new System.Collections.Stack(); // ' STORE NUMBER
            short sIdx = 0;
            string sThisCh = null;
            string sNum1 = null;
            string sNum2 = null;
            string sCalResult = null;
            sIdx = 0;
            // ' 若是數字則放到堆疊 若是運算子則與前兩數字運算並取代原本兩數字，再丟到堆疊中
            while ((sIdx <= objBalan.Count - 1))
            {
                sThisCh = (string)objBalan[sIdx];
                // Operators consume the two most recent values; numbers are pushed as-is.
                if (!(sOperator.IndexOf(sThisCh) < 0))
                {
                    // The first pop is the right operand, so 8 2 / computes 8 / 2, not 2 / 8.
                    sNum2 = (string)objStack.Pop();
                    sNum1 = (string)objStack.Pop();
                    sCalResult = (string)Cal(sNum1, sNum2, sThisCh);
                    // An error string containing "#" from Cal stops evaluation and becomes the
                    // whole result.
                    if (!(sCalResult.IndexOf("#") < 0))
                    {
                        objStack.Clear();
                        objStack.Push(sCalResult);
                        return sCalResult;
                    }

                    objStack.Push(sCalResult);
                }
                else
                {
                    objStack.Push(sThisCh);
                }

                sIdx += 1;
            }

            // A validated expression leaves exactly one value on the stack, the final result.
            return (string)objStack.Peek();
        }

        /// <summary>
        /// + - * / use decimal and ^ uses double Math.Pow; each result goes back to a string.
        /// ToDec parses with the current culture; CheckExpr rejects malformed tokens such
        /// as "1..2", and an overflow throws and reaches the caller.
        /// </summary>
        public object Cal(string sNum1, string sNum2, string cOpr)
        {
            string sCal = "";
            switch (cOpr ?? "")
            {
                case "+":
                    {
                        sCal = Convert.ToString(ToDec(sNum1) + ToDec(sNum2));
                        break;
                    }

                case "-":
                    {
                        sCal = Convert.ToString(ToDec(sNum1) - ToDec(sNum2));
                        break;
                    }

                case "*":
                    {
                        sCal = Convert.ToString(ToDec(sNum1) * ToDec(sNum2));
                        break;
                    }

                case "/":
                    {
                        // A zero or blank divisor gives "#UNDEFINE" instead of letting decimal
                        // division throw.
                        if (string.IsNullOrEmpty(sNum2.Trim()) | ToDec(sNum2) == 0m)
                        {
                            sCal = "#UNDEFINE";
                        }
                        else
                        {
                            sCal = Convert.ToString(ToDec(sNum1) / ToDec(sNum2));
                        }

                        break;
                    }

                case "^":
                    {
                        // Pow works in double, so large or fractional results can lose precision
                        // or print in exponent form, which ToDec then accepts in later steps.
                        sCal = Convert.ToString(Math.Pow(Convert.ToDouble(sNum1), Convert.ToDouble(sNum2)));
                        break;
                    }
                }

            return sCal;
        }

        // Results of ^ may print in exponent form, such as "1E+20".
        private static decimal ToDec(string s)
        {
            // Number allows signs, group and decimal separators; adding AllowExponent lets earlier
            // ^ results such as "1E+20" parse.
            return decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Runs the four stages in order on a fresh pair of lists, so nothing carries over between
        /// calls.
        /// </summary>
        public string CalculateExpression(string sExpr)
        {
            // Blank input returns "" before CreateExpr, which reads the first character.
            if (string.IsNullOrEmpty(sExpr.Trim()))
                return "";

            var objExpr = new System.Collections.ArrayList();
            var objBalanExpr = new System.Collections.ArrayList();
            // ' 清 空 陣 列
            objExpr.Clear();
            objBalanExpr.Clear();
            // ' 將運算式存入物件中
            CreateExpr(sExpr, objExpr);
            // ' 判斷運算式正確性
            if (CheckExpr(objExpr))
            {
                // Postfix conversion and evaluation run only after validation, which relies on
                // balanced parentheses and an operand for every operator.
                GenBalanExpr(objExpr, objBalanExpr);
                return CalculatingBalan(objBalanExpr);
            }
            else
            {
                // This exact text is what txt_KeyDown compares against to show its error message,
                // so the two must stay the same.
                return "Missing operand";
            }
        }
    }
}
