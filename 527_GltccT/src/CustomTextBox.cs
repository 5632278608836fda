/*
 * A text box that accepts only characters from a mask. Setting InputMask rebuilds the
 * allowed-character array through OnInputMaskChanged. Both preview handlers then check typed input
 * against that array. Space cycles the text through the allowed characters in order, using
 * GetNextChar. Digit keys 0 to 3 replace the whole text with that digit, but only if the mask
 * allows it. After every key press the caret is moved to the end of the trimmed text.
 */
namespace GltccT
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register(
            "InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        /// <summary>
        /// Holds the normalized mask and starts empty, so until a mask is set every digit and text
        /// input is rejected.
        /// </summary>
        private char[] validChars = new char[0];

        public string InputMask
        {
            get { return (string) (GetValue(InputMaskProperty)); }
            set { SetValue(InputMaskProperty, value); }
        }

        private char[] ValidChars
        {
            get { return validChars; }
            set { validChars = value; }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var txtBox = sender as CustomTextBox;
            // The mask is trimmed, stripped of commas and upper-cased, so "a,b,c" becomes the
            // three characters A, B and C.
            txtBox.ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier, only navigation keys, Space and the digits 0 to 3 reach the base
            // handler. Every other key is marked handled.
            if (Keyboard.Modifiers == ModifierKeys.None)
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
                    case Key.PageUp:
                    case Key.Next:
                    case Key.End:
                    case Key.Home:
                        break;
                    case Key.Space:
                        // Handled is set before the read-only check, so Space is swallowed even
                        // when the box cannot change.
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text);
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // The digit replaces the whole text instead of being inserted, so key
                        // entry keeps the box at a single character.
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
            // Runs for swallowed keys too, collapsing any selection and placing the caret after
            // the last non-blank character.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composition is checked against the mask.
            if (!ValidChars.Contains(e.Text[0])) e.Handled = true;
            else base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns the mask character after the current one, wrapping from the last back to the
        /// first. With mask "123", "3" gives "1" and an empty text gives "1". A character not in
        /// the mask, or an empty mask with non-blank text, leaves the text unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            // Upper-cased so that it matches the upper-cased mask.
            var cC = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == cC)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }
    }
}
