/*
 * Text editor that limits input to the characters of InputMask and, when Format contains "M", acts
 * as a picker that cycles through them. Changing InputMask or InputMaskSpliter rebuilds
 * _validChars, which is the upper-cased mask with separators removed. OnTextChanged uses it to
 * reject or re-case text, and the key handlers and GetNextChar use it for picking. Until one of
 * those properties changes, _validChars is null and text is not checked.
 */
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace JalroTra
{
    public partial class MaskedTextBox : XamTextEditor
    {
        /// <summary>
        /// Format is read as flags: "!" upper-cases the text after each accepted change and "M"
        /// turns on picker mode; other characters have no effect in this class.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), 
            typeof(MaskedTextBox), new UIPropertyMetadata(""));
        
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Separator removed from InputMask to get the valid characters: with the default ",", a
        /// mask of "Y,N" allows Y and N.
        /// </summary>
        public static readonly DependencyProperty InputMaskSpliterProperty = DependencyProperty.Register("InputMaskSpliter", 
            typeof (string), typeof (MaskedTextBox), new UIPropertyMetadata(",", InputMaskSpliterChanged));

        public string InputMaskSpliter
        {
            get { return (string) GetValue(InputMaskSpliterProperty); }
            set { SetValue(InputMaskSpliterProperty, value); }
        }

        /// <summary>
        /// Rebuilds _validChars from the current InputMask; an empty separator keeps the mask
        /// whole.
        /// </summary>
        private static void InputMaskSpliterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            string spliter = e.NewValue.ToString();
            (sender as MaskedTextBox)._validChars = (spliter.Length == 0 ? (sender as MaskedTextBox).InputMask : (sender as MaskedTextBox).InputMask.Replace(spliter, "")).ToUpper();
        }

        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", 
            typeof(string), typeof(MaskedTextBox), new UIPropertyMetadata("", OnInputMaskChanged));
        
        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }
        /// <summary>
        /// Upper-cased valid characters; null until InputMask or InputMaskSpliter changes.
        /// </summary>
        private string _validChars;
        /// <summary>
        /// Counterpart of InputMaskSpliterChanged that uses the new mask, so the two properties can
        /// be set in either order.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            string spliter = (sender as MaskedTextBox).InputMaskSpliter;
            (sender as MaskedTextBox)._validChars = (spliter.Length == 0 ? e.NewValue.ToString() : e.NewValue.ToString().Replace(spliter, "")).ToUpper();
        }

        public MaskedTextBox()
        {
            Margin = new Thickness(0, 0, 0, 0);
        }

        protected override void OnTextChanged(string previousValue, string currentValue)
        {
            if (_validChars == null)
            {
                base.OnTextChanged(previousValue, currentValue);
                if (Format.Contains("!"))
                    Text = Text.ToUpper();
                return;
            }
            // Each character is checked twice: against _validChars ignoring case, then exactly
            // against InputMask to enforce the mask's letter case.
            for (int i = 0; i < currentValue.Length; i++)
            {
                if (!_validChars.Contains(currentValue[i].ToString().ToUpper()))
                {
                    // A character outside the mask restores the previous text, and
                    // base.OnTextChanged is not called for the rejected value.
                    System.Action Do = () => { 
                        Text = previousValue;
                    };
                    // Queued at background priority so the reset runs after the current text
                    // change completes, instead of nesting a new change inside this one.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, Do);   
                    return;
                }
                if (!InputMask.Contains(currentValue[i].ToString()))
                {
                    System.Action Do = () =>
                    {
                        // Replaces the text with the mask's own character. With InputMask "Y,N",
                        // typing "y" finds index 0 in "Y,N" and sets the text to "Y".
                        Text = InputMask[InputMask.ToUpper().IndexOf(currentValue[i].ToString().ToUpper())].ToString();
                    };
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, Do);   
                    return;
                }
            }
            base.OnTextChanged(previousValue, currentValue);
            if (Format.Contains("!"))
                Text = Text.ToUpper();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            // In picker mode Space cycles the value, and Back and Delete are swallowed, so the
            // text cannot be cleared from the keyboard.
            if (Format.Contains("M"))
            {
                switch (e.Key)
                {
                    case Key.Space:
                        if (IsReadOnly) return;
                        e.Handled = true;
                        Text = GetNextChar(Text);
                        SelectionStart = TextLength;
                        SelectionLength = 0;
                        break;
                    case Key.Back:
                    case Key.Delete:
                        e.Handled = true;
                        break;
                    default:
                        base.OnPreviewKeyDown(e);
                        break;
                }
            }
            else
                base.OnPreviewKeyDown(e);
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys are filtered only in picker mode with a mask; Enter, Tab, Escape, Insert,
            // Delete and F1 to F12 go to the base editor unchanged.
            if (!Format.Contains("M") || _validChars == null || IsNotProcessKey(e.Key))
            {
                base.OnKeyDown(e);
                return;
            }
            if (e.Key == Key.System || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                base.OnKeyDown(e);
                return;
            }
            // Selecting everything first makes an accepted key replace the whole text rather than
            // be inserted into it.
            SelectAll();
            // A key whose string is not in _validChars is swallowed and the caret moved to the
            // end, leaving the text unchanged.
            if (!_validChars.Contains(KeyToString(e.Key)))
            {
                e.Handled = true;
                SelectionStart = TextLength;
                SelectionLength = 0;
                return;
            }
            base.OnKeyDown(e);
        }


        private bool IsNotProcessKey(Key code)
        {
            if (code == Key.Return || code == Key.Tab || code == Key.Escape || code== Key.Insert
                || code == Key.Delete || code == Key.F1 || code == Key.F2 || code == Key.F3 || code == Key.F4
                || code == Key.F5 || code == Key.F6 || code == Key.F7 || code == Key.F8 || code == Key.F9
                || code == Key.F10 || code == Key.F11 || code == Key.F12)
                return true;
            return false;
        }

        /// <summary>
        /// Turns a key into the text compared with _validChars; a result of several characters is
        /// matched as a substring.
        /// </summary>
        private string KeyToString(Key code)
        {
            switch (code)
            {
                case Key.NumPad0:
                    return "0";
                case Key.NumPad1:
                    return "1";
                case Key.NumPad2:
                    return "2";
                case Key.NumPad3:
                    return "3";
                case Key.NumPad4:
                    return "4";
                case Key.NumPad5:
                    return "5";
                case Key.NumPad6:
                    return "6";
                case Key.NumPad7:
                    return "7";
                case Key.NumPad8:
                    return "8";
                case Key.NumPad9:
                    return "9";
                case Key.Multiply:
                    return "*";
                case Key.D0:
                    // Gives the US-layout symbol only when Shift is the sole modifier held, since
                    // the modifiers are compared for equality.
                    return Keyboard.Modifiers == ModifierKeys.Shift ? ")" : "0";
                case Key.D1:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "!" : "1";
                case Key.D2:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "@" : "2";
                case Key.D3:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "#" : "3";
                case Key.D4:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "$" : "4";
                case Key.D5:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "%" : "5";
                case Key.D6:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "^" : "6";
                case Key.D7:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "&" : "7";
                case Key.D8:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "*" : "8";
                case Key.D9:
                    return Keyboard.Modifiers == ModifierKeys.Shift ? "(" : "9";
                // Other keys use their enum name, so letter keys give upper-case letters such as
                // "A", which match the upper-cased _validChars.
                default:
                    return code.ToString();
            }
        }

        /// <summary>
        /// Returns the valid character after the first character of the trimmed text, wrapping to
        /// the start. With _validChars "YN", "Y" gives "N", "N" gives "Y" and blank text gives "Y".
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (_validChars == null || _validChars.Length == 0) return currentChar;
            char[] ch = _validChars.ToCharArray();
            if (currentChar.Trim() == "") return ch[0].ToString();
            char currChar = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ch.Length; i++)
            {
                if (ch[i] == currChar)
                {
                    if (i == ch.Length - 1)
                        return ch[0].ToString();
                    return ch[i + 1].ToString();
                }
            }
            // Text whose first character is not a valid character is returned unchanged.
            return currentChar;
        }
    }
}
