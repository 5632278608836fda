/*
 * A text box that holds one character taken from the InputMask set. The InputMask change callback
 * fills ValidChars, and every key and text check reads it. Space steps the text to the next
 * allowed character through GetNextChar, and the keys 0 to 3 replace the text when that digit is
 * allowed. Navigation keys, Tab, Enter and Escape pass through, and other keys are swallowed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gltctm200
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Registered with OnInputMaskChanged as its change callback, which rebuilds ValidChars
        /// from each new mask.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register(
            "InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        #region PROPERTIES
        /// <summary>
        /// Starts as an empty array rather than null, so the Contains and Length checks work before
        /// any mask is set.
        /// </summary>
        private char[] _validChars = new char[0];
        private char[] ValidChars
        {
            get { return _validChars; }
            set { _validChars = value; }
        }
        #endregion

        #region METHODS
        public string InputMask
        {
            get { return (string) GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }
        /// <summary>
        /// Commas are dropped and letters upper-cased, so "a,b,c" gives A, B, C. This only runs
        /// when InputMask is set, so ValidChars stays empty until then.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only keys pressed with no modifier can change the text. With Shift, just navigation,
            // Tab, Enter and Escape get through, and any other modifier combination blocks the
            // key.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                        break;
                    case Key.Space:
                        // Marked handled before the read-only check, so Space never reaches the
                        // base editing, even on a read-only box.
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // With mask "0,1,2", text "1" becomes "2", and "2" wraps back to "0".
                        Text = GetNextChar(Text.Trim());
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // The digit replaces the whole text rather than being inserted, and it is
                        // dropped if the mask lacks it.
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
            // Runs after every key, blocked or not, and parks the caret at the end of the trimmed
            // text before the base handler runs.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composition is tested, and it is compared as-is
            // against the upper-cased mask.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        private string GetNextChar(string currentChar)
        {
            // Blank text starts the cycle at the first mask character. With an empty mask, the
            // blank text is returned unchanged.
            if (currentChar.Trim() == "")
                return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            else
            {
                // Upper-cased to match ValidChars. A character that is not in the mask falls
                // through the loop, and the text is returned unchanged.
                char c = currentChar.Trim().ToUpper().ToCharArray()[0];
                for (int i = 0; i < ValidChars.Length; i++)
                {
                    if (ValidChars[i] == c)
                    {
                        // The last mask character wraps to the first, so mask "A,B,C" turns "C"
                        // into "A".
                        if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                        else return ValidChars[i + 1].ToString();
                    }
                }
                return currentChar;
            }
        }
        #endregion
    }
}
