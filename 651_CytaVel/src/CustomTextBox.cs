/*
 * A TextBox that holds a single character picked from the set given by InputMask. Setting
 * InputMask fills ValidChars, which both input handlers then check. OnPreviewKeyDown intercepts
 * keys: with no modifier, digits 0 to 3 replace the whole text when the mask allows them, Space
 * toggles between 1 and 2, navigation keys pass and everything else is consumed. With Shift only
 * navigation keys pass. OnPreviewTextInput drops composed text whose first character is outside
 * the mask.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CytaVel
{
    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));
        /// <summary>
        /// Trimmed, upper-cased characters of InputMask. It is empty until a mask is set, so until
        /// then every Contains check fails and all digit keys and typed text are rejected.
        /// </summary>
        private char[] _validChars = new char[0];
        private char[] ValidChars
        {
            get { return _validChars; }
            set { _validChars = value; }
        }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomTextBox tb = sender as CustomTextBox;
            // For example, mask " 0123 " gives ['0','1','2','3'] and mask "ab" gives ['A','B'], so
            // typed lowercase letters then fail the check in OnPreviewTextInput.
            tb.ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            // Ctrl or Alt held alone goes straight to the base handler and skips the caret reset.
            // Combinations such as Ctrl+Shift match none of the branches below, so the final else
            // consumes them.
            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Alt)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Up:
                    case Key.Down:
                    case Key.Right:
                    case Key.Left:
                        break;
                    case Key.Space:              // dùng phím space thay ví up down
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // The toggle ignores the mask: "1" becomes "2", and any other text,
                        // including "2" or empty, becomes "1".
                        if (Text.Trim() == "1") Text = "2"; else Text = "1";
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // A digit replaces the whole text rather than inserting. With mask "12",
                        // pressing 3 is consumed and leaves the text unchanged.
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
                        // Every other unmodified key is consumed, including digits 4 to 9, letters
                        // and Backspace.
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
                    case Key.Up:
                    case Key.Down:
                    case Key.Right:
                    case Key.Left:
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
            // This runs on every path except the Ctrl/Alt and read-only returns. It puts the caret
            // after the trimmed text with nothing selected.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is compared against the mask.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char ch = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == ch)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }
    }

}
