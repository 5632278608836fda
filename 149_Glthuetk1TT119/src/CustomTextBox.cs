/*
 * A text box that accepts only a few single-character codes and mirrors its Text into a bindable
 * Value. Setting InputMask fills ValidChars, which the key and text-input overrides check. Allowed
 * digit keys replace the whole text, and Space toggles between "1" and "0". Navigation keys pass
 * through, and every other key is swallowed. For example, with InputMask "01", pressing 3 leaves
 * the text unchanged, while pressing 1 sets it to "1".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace Glthuetk1TT119
{
    public class CustomTextBox : TextBox 
    {
        /// <summary>
        /// Holds the upper-cased mask characters, which are compared case-sensitively against both
        /// key digits and typed text.
        /// </summary>
        private char[] validChars = new char[0];
        public CustomTextBox() 
        {
            // Binds Value to this box's own Text, two-way, updating on every change, so Value
            // follows each keystroke and setting Value from outside rewrites Text.
            SetBinding(ValueProperty, new System.Windows.Data.Binding("Text")
            {
                Source = this,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
        }

        private char[] ValidChars
        {
            get { return validChars; }
            set { validChars = value; }
        }

        /// <summary>
        /// The default "" never raises the change callback, so only an explicit assignment, even of
        /// the same "", leaves ValidChars as set by the mask.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        public string InputMask
        {
            get { return (string) GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value);}
        }

        /// <summary>
        /// ValidChars is assigned only here, trimmed and upper-cased. The callback does not run for
        /// the default "", so a box whose InputMask is never set keeps an empty ValidChars and
        /// accepts no digit keys or text input.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only unmodified keys can edit the text; with Shift, only navigation passes, and with
            // any other modifier, every key is swallowed.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // These navigation keys are left unhandled so focus movement and dialog
                    // default/cancel keys still work.
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Space toggles rather than appends: a trimmed "1" becomes "0", and anything
                    // else, including empty or "2", becomes "1", regardless of ValidChars.
                    case Key.Space:
                        e.Handled = true;
                        // Read-only returns before the caret move and base call; the key is still
                        // marked handled, so nothing is typed.
                        if (IsReadOnly) return;
                        if (this.Text.Trim() == "1") 
                            this.Text = "0";
                        else
                            this.Text = "1";
                        break;
                    // Each digit key marks the key handled and, if the digit is in ValidChars,
                    // replaces the entire text with it, so the box never holds more than one typed
                    // character.
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if(this.ValidChars.Contains('0'))
                            this.Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (this.ValidChars.Contains('1'))
                            this.Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (this.ValidChars.Contains('2'))
                            this.Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (this.ValidChars.Contains('3'))
                            this.Text = "3";
                        break;
                    // Letters, Backspace, Delete and all other keys are blocked here, so the text
                    // can change only through the cases above.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if(Keyboard.Modifiers == ModifierKeys.Shift)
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
                // Ctrl, Alt or combined modifiers block every key, including shortcuts such as
                // Ctrl+V.
                e.Handled = true;
            }
           

            // The caret is pushed to the end of the trimmed text after each key; for text "1",
            // SelectionStart becomes 1.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Filters text arriving by text input, judging only its first character against
            // ValidChars, for example rejecting "5" when the mask is "0123".
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        private string GetNextChar(string currentChar)
        {
            if ((currentChar.Trim() == ""))
                return ValidChars[0].ToString();
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }

        public static readonly DependencyProperty ValueProperty =
                  DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox),
                        new UIPropertyMetadata(null));

        /// <summary>
        /// Mirrors Text through the constructor's binding, so it normally holds the current string.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
