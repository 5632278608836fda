/*
 * A TextBox that holds a single character drawn from the set given in InputMask. Setting InputMask
 * stores it upper-cased as ValidChars, and typed text is filtered against that set. Space cycles
 * to the next allowed character, and digit keys 0 to 3 replace the text when the digit is allowed.
 * Navigation keys pass through, Alt or Control alone go straight to the base, and most other keys
 * are swallowed. ValidChars stays unset until InputMask changes from its default, so the key and
 * text handlers depend on a mask being set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Glctpb
{
    public class MaskedBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty =
        DependencyProperty.Register("InputMask", typeof(string), typeof(MaskedBox),
        new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));

        private char[] ValidChars { get; set; }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Example: a mask " yn " is trimmed and upper-cased to ValidChars ['Y','N'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as MaskedBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The modifiers are compared for equality, so only Alt alone or Control alone bypass
            // the filter; combinations reach the final else and are swallowed.
            if (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control)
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
                        break;
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // Space never inserts a space; it replaces the whole text with the next
                        // allowed character.
                        Text = GetNextChar(Text);
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // The whole text becomes the digit only if the mask contains it, and
                        // otherwise nothing changes. Other digit keys fall to the default branch,
                        // which marks them handled.
                        if (Array.Exists(ValidChars, delegate(char c) { return c == '0'; }))
                            Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Array.Exists(ValidChars, delegate(char c) { return c == '1'; }))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Array.Exists(ValidChars, delegate(char c) { return c == '2'; }))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Array.Exists(ValidChars, delegate(char c) { return c == '3'; }))
                            Text = "3";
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

            // Before the base handler runs, the caret moves to the end of the trimmed text with
            // nothing selected.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the input is checked, case-sensitively against the
            // upper-cased mask, so with mask YN a typed 'y' is rejected. A carriage return always
            // passes.
            if (!Array.Exists(ValidChars, delegate(char c) { return c == e.Text[0]; })
                 && e.Text != "\r") // Not Return
                e.Handled = true;
            else
                base.OnPreviewTextInput(e);
        }

        private string GetNextChar(string currentChar)
        {
            // Blank text starts at the first allowed character, the last character wraps to the
            // first, and text not in the mask is returned unchanged. Example: with mask YN, "y"
            // gives "N" and "N" gives "Y".
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char cc = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == cc)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString() ;
                }
            }
            return currentChar;
        }
    }
}
