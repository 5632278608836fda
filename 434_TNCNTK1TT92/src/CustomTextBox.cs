/*
 * A text box holding one character, which accepts only the keys a mask allows. Setting InputMask
 * fills the private character list through the change callback. The key-down override then does
 * three things with unmodified keys: digits 0 to 3 replace the whole Text when the digit is in
 * that list, Space toggles between "1" and "0", and every other key except navigation keys is
 * swallowed. Value is bound two-way to the control's own Text, so it mirrors whatever the key
 * handling writes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using System;
using System.Linq;

namespace TNCNTK1_TT92
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Defaults to an empty string. The metadata default does not raise OnInputMaskChanged, so
        /// the valid-character list stays null until InputMask is actually assigned.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof (string), typeof (CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (object), typeof (CustomTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Trimmed, upper-cased characters of InputMask. The key and text-input handlers call
        /// Contains on it, so InputMask must be assigned before those handlers run.
        /// </summary>
        private char[] _validChars;

        public CustomTextBox()
        {
            // The source is this control with path Text, updated on every change. Reading Value
            // gives the current text, and setting Value writes it back into Text.
            SetBinding(ValueProperty, new Binding("Text")
                {
                    Source = this,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay
                });
        }

        private char[] ValidChars
        {
            get { return _validChars; }
            set { _validChars = value; }
        }

        public string InputMask
        {
            get { return (string) GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var mt = sender as CustomTextBox;
            // A mask of "0123 " becomes ['0','1','2','3']. The characters act as a set of allowed
            // entries, not as positions.
            mt.ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only unmodified keys can change Text. With Shift held, only navigation keys pass
            // through, and any other modifier combination is swallowed entirely.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // These keys are left unhandled so focus and caret movement keep working.
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;

                    // Trimmed text "1" becomes "0", and anything else, empty included, becomes
                    // "1". The mask is not consulted for this toggle.
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Text.Trim() == "1") Text = "0";
                        else Text = "1";
                        break;
                    // Key 0
                    case Key.D0:
                    case Key.NumPad0:
                        // The key is marked handled even when the box is read-only or the digit is
                        // not in the mask, so no default insertion happens. An allowed digit
                        // replaces the whole text instead of being inserted.
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('0')) Text = "0";
                        break;
                    // Key 1
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1')) Text = "1";
                        break;
                    // Key 2
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('2')) Text = "2";
                        break;
                    // Key 3
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('3')) Text = "3";
                        break;
                    // Every other unmodified key is swallowed, letters, Backspace and Delete
                    // included.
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
                    case Key.Return:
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

            // This runs after every key, handled or not, and parks the caret after the trimmed
            // text with nothing selected.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composition is checked, and the check is
            // case-sensitive against the upper-cased mask. A lowercase letter is therefore
            // rejected even if its capital is in the mask.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns the mask character after currentChar, wrapping to the first. With mask "012",
        /// "2" gives "0" and a blank gives "0". A character outside the mask comes back unchanged
        /// and untrimmed.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char cc = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == cc)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

    }
}
