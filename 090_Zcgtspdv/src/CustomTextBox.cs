/*
 * A WPF text box that holds one character from a mask, changed by key presses rather than by free
 * typing. Setting InputMask fills ValidChars through the property-changed callback.
 * OnPreviewKeyDown and OnPreviewTextInput both read that array, so the mask must be set before any
 * input arrives. Digit keys 0 to 3 replace the whole text with that digit when the mask allows it.
 * Space steps to the next mask character through GetNextChar, most other keys are swallowed, and
 * the caret then moves to the end of the trimmed text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zcgtspdv
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// The empty-string default does not raise OnInputMaskChanged, so ValidChars stays null
        /// until a different mask is assigned.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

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

        private char[] _validChars;
        char[] ValidChars
        {
            get { return _validChars; }
            set { _validChars = value; }
        }

        /// <summary>
        /// Turns the mask into single characters: it trims the outer spaces, drops the commas and
        /// uppercases the rest. "0,1,2,3" gives '0','1','2','3', but inner spaces remain, so "0, 1"
        /// gives '0',' ','1'.
        /// </summary>
        static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((CustomTextBox)sender).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier, Tab, Enter and Escape keep their normal handling. The navigation
            // keys share the default branch, so they are swallowed along with every key not
            // listed.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                        break;

                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                    default:

                        e.Handled = true;
                        break;

                    // Each digit case marks the key handled first, so a read-only box or a digit
                    // missing from the mask still ignores it; otherwise the whole text is
                    // replaced, never appended to. The read-only return also skips the caret reset
                    // and the base call.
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


                    // Space cycles the current character: with mask "0,1,2,3" the text "3" becomes
                    // "0".
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text.Trim());
                        break;
                }
            }
            else
                if (Keyboard.Modifiers == ModifierKeys.Shift)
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

            // Runs for every key that did not return early, handled or not.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Validate textbox input
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns the mask character after the current one, wrapping from the last to the first;
        /// blank input yields the first mask character.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();
            else
            {
                // Only the first character, uppercased, is looked up: mask "0,1,2,3" and text "1"
                // give "2". A character not in the mask is returned unchanged.
                char input = currentChar.Trim().ToUpper().ToCharArray()[0];
                for (int i = 0; i < ValidChars.Length; i++)
                {
                    if (ValidChars[i] == input)
                    {
                        if (i == ValidChars.Length - 1)
                            return ValidChars[0].ToString();
                        else
                            return ValidChars[i + 1].ToString();
                    }
                }

                return currentChar;
            }
        }
    }
}
