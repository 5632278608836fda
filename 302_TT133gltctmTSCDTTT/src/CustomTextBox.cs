/*
 * A TextBox that lets the user pick a code from a fixed set of characters given by InputMask. The
 * mask is normalized into a character list whenever it changes. Space cycles through that list,
 * and digit keys 0 to 3 set the text directly when that digit is in the list. Any typed text is
 * filtered against the list. Navigation keys pass through when pressed alone or with Shift, while
 * every other key and modifier combination is swallowed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TT133gltctmTSCDTTT
{
    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox),
            new UIPropertyMetadata("", OnInputMaskChanged));

        public string InputMask
        {
            get
            {
                return (string)GetValue(InputMaskProperty);
            }
            set
            {
                SetValue(InputMaskProperty, value);
            }
        }

        private char[] ValidChars { get; set; }

        /// <summary>
        /// Commas are removed, the ends are trimmed and the text is upper-cased, so the mask
        /// "1,2,3" becomes ['1','2','3'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((CustomTextBox)sender).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier, navigation keys fall through to the base handler, Space and digits
            // are consumed and rewrite the text themselves, and everything else is swallowed.
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Space cycles to the next mask character; a read-only box returns early,
                    // which also skips the caret reset and the base call below.
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text.Trim());
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // A digit replaces the whole text, and only when the mask contains it;
                        // otherwise the key is still consumed and nothing changes.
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
                    default:
                        e.Handled = true;
                        break;
                }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else
            {
                e.Handled = true;
            }
            // After every key that did not return early, the caret is collapsed at the end of the
            // trimmed text.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Input is rejected unless its first character is in the mask; the test is
            // case-sensitive against the upper-cased mask, so a lowercase letter is refused.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// The current character is upper-cased before lookup, so with mask ['1','2','3'] an empty
        /// text gives "1", "2" gives "3" and "3" wraps to "1"; a character not in the mask is
        /// returned unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char ch1 = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
                if (ValidChars[i] == ch1)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            return currentChar;
        }
    }
}
