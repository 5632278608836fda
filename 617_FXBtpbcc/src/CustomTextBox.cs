/*
 * Restricts a TextBox to the characters listed in InputMask. A change to InputMask is turned into
 * the uppercase ValidChars array, and the key and text input overrides check each character
 * against it. Digit keys 0–3 replace the whole text with that digit, Space toggles the text
 * between 1 and 0, and navigation keys pass through. Value is bound two-way to the control's own
 * Text, so it follows every edit, and writing Value rewrites Text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FXBtpbcc
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// ValidChars is set only in the change callback, so while the default stays in place it is
        /// empty and the Contains checks refuse every character.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Holds the mask characters trimmed and uppercased; only OnInputMaskChanged replaces it.
        /// </summary>
        char[] validChars = new char[0];
        private char[] ValidChars
        {
            get { return validChars; }
            set { validChars = value; }
        }

        public CustomTextBox()
        {
            // Binds Value to this control's Text with PropertyChanged, so Value updates on every
            // keystroke rather than on lost focus.
            SetBinding(ValueProperty, new System.Windows.Data.Binding("Text")
            {
                Source = this,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
        }

        /// <summary>
        /// Valid String
        /// </summary>
        public string InputMask
        {
            get { return (string)this.GetValue(InputMaskProperty); }
            set { this.SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Turns the new mask into characters after Trim and ToUpper, e.g. " 0123 " gives
        /// ['0','1','2','3'] and "ab" gives ['A','B'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender,
                    DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier, only Tab, Enter, Escape, the arrows, Space and the digits 0–3 are
            // not simply swallowed. With Shift, only the navigation keys pass. Any other modifier
            // combination blocks every key.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                        break;
                    case Key.Space:
                        e.Handled = true;
                        // A read-only box returns here, which skips the caret reset and the base
                        // call below.
                        if (IsReadOnly) return;
                        // Space toggles between "1" and "0" without consulting ValidChars; any
                        // text other than "1" becomes "1".
                        if ((Text.Trim()) == "1") Text = "0";
                        else Text = "1";
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // The digit replaces the whole text rather than being inserted, and a
                        // digit missing from the mask is dropped without changing the text.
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
            else e.Handled = true;

            // After every key that is not returned early, the caret goes to the end of the trimmed
            // text with nothing selected, so typing never works on a selection.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;


            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Compares only the first character of the composition, so with mask "AB" a lowercase
            // 'a' is refused because the mask was uppercased.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Cycles through the mask. With mask "0123", "1" gives "2" and "3" wraps to "0". Blank
        /// input gives the first mask character, and a character not in the mask is returned
        /// unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();

            char cc = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == cc)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                    {
                        return ValidChars[i + 1].ToString();
                    }
                }
            }

            return currentChar;
        }

        public object Value
        {
            get { return this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
    }
}
