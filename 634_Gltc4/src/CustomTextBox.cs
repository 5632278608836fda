/*
 * A TextBox that limits what can be entered to the characters in its InputMask. Each change of the
 * mask rebuilds ValidChars, which both key handlers check. Key presses are handled first:
 * navigation keys pass through, the digits 0 to 3 replace the whole text with that digit when the
 * mask holds it, Space toggles "1" and "0", and other keys are swallowed. After every key the
 * caret moves to the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gltc4
{
    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox),
            new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));

        /// <summary>
        /// Holds the mask's characters, trimmed and uppercased, in mask order; GetNextChar depends
        /// on that order.
        /// </summary>
        char[] ValidChars { get; set; }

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


        /// <summary>
        /// Trim only removes outer blanks, so " 0a1 " becomes ['0','A','1'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }       
        /// <summary>
        /// With no modifier the first switch applies. With Shift, only navigation keys get through.
        /// Any other combination, such as Ctrl or Alt, is marked handled.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Escape:
                        break;

                    // Each digit key replaces the entire text rather than inserting. A read-only
                    // box still swallows the key.
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1')) Text = "1";
                        break;

                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('0')) Text = "0";
                        break;
                    // Space does not consult the mask: a trimmed "1" becomes "0", and anything
                    // else, including blank, becomes "1".
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Text.Trim() == "1") Text = "0";
                        else Text = "1";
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
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Escape:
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
            // This runs for every key, handled or not. For text "1 " the caret lands at 1.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Only the first character is checked, and it is not uppercased, so with mask "ab" a typed
        /// "a" is rejected because the mask holds 'A'.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns the mask character after the given one and wraps at the end: with mask "012",
        /// "1" gives "2" and "2" gives "0". Blank input gives the first character, and a character
        /// outside the mask is returned unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char chr = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == chr)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }  
    }
}
