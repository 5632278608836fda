/*
 * A TextBox that holds one character picked from a comma-separated mask. Setting InputMask
 * rebuilds the allowed-character array, and the key handlers check that array. With no modifier
 * pressed, Space steps the text to the next allowed character, and digits 0 to 3 replace the text
 * when the mask allows them. Most other keys are swallowed. Value is bound two-way to the box's
 * own Text, so the two track each other.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace GLMAUHD30
{
    public class CustomTextBox :  System.Windows.Controls.TextBox
    {
        #region Properties
        /// <summary>
        /// The change callback does not run for the default empty mask, which is why the character
        /// array starts empty.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata(string.Empty, OnInputMaskChanged));

        /// <summary>
        /// With this empty array no character is accepted, and Space leaves an empty box as it is.
        /// </summary>
        private char[] _validChars = new char[0];
        private char[] ValidChars
        {
            get { return this._validChars; }
            set { this._validChars = value; }
        }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        public CustomTextBox()
        {
            // This binding uses the box itself as source and Text as path, updated on every
            // change. Setting Value therefore writes Text, and each edit of Text writes Value.
            SetBinding(ValueProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// ValidChars starts empty and is reassigned only here. The mask is trimmed at its ends, commas are dropped
        /// and it is upper-cased, so "a,b,c" becomes {'A','B','C'}. Inner spaces are kept.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",","").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only unmodified keys can change the text. With Shift, only navigation and
            // Tab/Return/Escape pass. Any other modifier combination is swallowed entirely.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                        break;

                    // For mask "A,B,C" and text "B", Space sets "C", and from "C" it wraps to "A".
                    // A read-only box swallows the key without changing anything.
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text);
                        break;

                    // A digit key on the top row or keypad replaces the whole text with that
                    // digit, but only when the mask contains it. Otherwise the key is swallowed
                    // and the text is unchanged.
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

                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Prior:
                    case Key.Next:
                    case Key.End:
                    case Key.Home:
                        break;

                    // Every other unmodified key, including letters, Backspace and Delete, is
                    // marked handled, so the base TextBox does not act on it.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift)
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
            // After every key, handled or not, the caret moves to the end of the trimmed text with
            // nothing selected, and only then does the base handler run.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Rejects any text input whose first character is not in the mask. Accepted input goes
            // on to the base handler.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        private string GetNextChar(string currentChar)
        {
            // Blank text starts the cycle at the first allowed character. When the mask is empty,
            // the text is returned unchanged.
            if (currentChar.Trim() == "") return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            // Only the first character of the trimmed, upper-cased text is matched, so "b " is
            // found as 'B'.
            char currChar = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == currChar)
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
            }
            // Text whose first character is not in the mask is returned as it is, so Space leaves
            // it unchanged.
            return currentChar;
        }


    }
}
