/*
 * A WPF TextBox that holds one character picked from a comma-separated InputMask. Setting
 * InputMask rebuilds ValidChars through the property-changed callback, and all key handling reads
 * that array. Digit keys replace the whole text with the digit when the mask lists it, and Space
 * steps to the next allowed character through GetNextChar. Navigation and commit keys pass
 * through, and every other key is swallowed. After each key the caret is moved to the end of the
 * trimmed text.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace TT200gltctm01
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Registered with an empty default, and every later change goes through
        /// OnInputMaskChanged, the only place ValidChars is rebuilt.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask",
                                        typeof(string),
                                        typeof(CustomTextBox),
                                        new UIPropertyMetadata("",
                                                               new PropertyChangedCallback(OnInputMaskChanged)));
        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Allowed characters, uppercased and in mask order. The order matters because Space cycles
        /// through them in this sequence. While empty, no digit key changes the text and Space
        /// leaves the text as it is.
        /// </summary>
        private char[] ValidChars = new char[0];

        /// <summary>
        /// A mask of "1,2,3" gives ValidChars of 1, 2 and 3, trimmed and uppercased. The callback
        /// fires only on a change, so ValidChars stays empty until InputMask is set to something
        /// other than the default.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Unmodified keys get the full handling. With Shift, only navigation and commit keys
            // get through. Any other modifier state marks the key handled outright.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // Handled is set before the read-only check, so a space is never inserted even
                    // in a read-only box. With mask "1,2,3", text "3" becomes "1" and empty text
                    // becomes "1".
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text.Trim());
                        break;
                    // Each digit key is consumed unconditionally. The text becomes that digit only
                    // if the mask lists it, and it replaces the whole text instead of being
                    // inserted, so the box keeps a single character.
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('0')) Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1')) Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('2')) Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('3')) Text = "3";
                        break;
                    case Key.D4:
                    case Key.NumPad4:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('4')) Text = "4";
                        break;
                    case Key.D5:
                    case Key.NumPad5:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('5')) Text = "5";
                        break;
                    case Key.D6:
                    case Key.NumPad6:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('6')) Text = "6";
                        break;
                    case Key.D7:
                    case Key.NumPad7:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('7')) Text = "7";
                        break;
                    case Key.D8:
                    case Key.NumPad8:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('8')) Text = "8";
                        break;
                    case Key.D9:
                    case Key.NumPad9:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('9')) Text = "9";
                        break;
                    // Left unhandled so focus movement, Enter and Escape handling by the host
                    // window, and arrow navigation keep working.
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    default:
                        e.Handled = true;//Ko cho nhấn ký tự bên ngoài
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    default:
                        e.Handled = true;//Ko cho nhấn ký tự bên ngoài
                        break;
                }
            }
            else
            {
                e.Handled = true;
            }
            // Runs for every key, handled or not, and leaves nothing selected. With text "2 " the
            // caret goes to index 1.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            // Checks only the first composed character, and compares it case-sensitively with the
            // uppercased set, so with mask "A" a typed "a" is rejected.
            if (e.Text.Length > 0 && ValidChars.Contains(e.Text[0])) base.OnPreviewTextInput(e);        // allows the base to handle keystroke if it contains acceptable text
            else e.Handled = true;                                                                      // ignores keystroke if not in acceptable text
        }
        #region Hết thúc bằng cách set Text thay vì SelectedText

        /// <summary>
        /// Returns the character after currentChar in ValidChars, wrapping from the last to the
        /// first. Blank input yields the first allowed character, or the input unchanged when the
        /// mask is empty. A first character not in the mask also returns the input unchanged. Only
        /// the first character is compared, after uppercasing, so "2x" with mask "1,2,3" gives "3".
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            return currentChar;
        }
        #endregion
    }

}
