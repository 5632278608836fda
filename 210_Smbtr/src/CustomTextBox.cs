/*
 * A text box that holds a single character chosen by key. With no modifier, keys 0–3 replace the
 * whole text when that digit is in the input mask, Space toggles the text between "1" and "0"
 * whatever the mask, navigation keys pass, and every other key is swallowed. InputMask fills
 * ValidChars, which the key handler and the text-input filter both check. Value is bound two-way
 * to Text, so it carries the current text.
 */
using JalroTra;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Smbtr
{
    public class CustomTextBox : TextBox
    {
        public CustomTextBox()
        {
            // With PropertyChanged, Value follows every change of Text, and a binding on Value can
            // write back into Text.
            this.SetBinding(CustomTextBox.ValueProperty, new Binding("Text")
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            });
        }

        /// <summary>
        /// Changing this runs OnInputMaskChanged, the only place ValidChars is filled, so the mask
        /// must be set before digit keys or typed text reach the checks below.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
                     DependencyProperty.Register("InputMask", typeof(string),
                     typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object),
            typeof(CustomTextBox), new UIPropertyMetadata(null));

        private char[] _validChars;

        private char[] ValidChars
        {
            set { _validChars = value; }
            get { return _validChars; }
        }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Stores the mask trimmed and upper-cased, so a mask " ab " gives ['A','B'] and a typed
        /// lowercase letter then fails the check in OnPreviewTextInput.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender,
                     DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars =
                 e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        /// <summary>
        /// Alt combinations go straight to the base handler, skipping the caret reset at the end.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt)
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
                    case Key.Space:
                        e.Handled = true;
                        if (this.IsReadOnly)  return;
                          // "1" becomes "0", while "0", "2", blank or any other text becomes "1".
                          if (this.Text.Trim() == "1") this.Text = "0"; else this.Text = "1";
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (this.IsReadOnly)  return;
                        // A digit outside the mask is still marked handled, so the text stays as
                        // it was.
                        if ( this.ValidChars.Contains('0')) this.Text = "0"; 
                            break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (this.ValidChars.Contains('1')) this.Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (this.ValidChars.Contains('2')) this.Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (this.ValidChars.Contains('3')) this.Text = "3";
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
                // With Shift held, only Tab, Enter, Escape and the arrows get through.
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
                e.Handled = true;

            // After every key except Alt combinations, the caret is put after the trimmed text
            // with nothing selected.
            base.SelectionStart = this.Text.Trim().Length;
            base.SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is checked against the mask; a match
            // passes the whole input on.
            if (!this.ValidChars.Contains(e.Text[0]))
                e.Handled = true;
            else
                base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Cycles through the mask. Blank text gives the first valid char, and a match gives the
        /// next one with wrap-around, so with mask "012" the text "2" gives "0". Text not in the
        /// mask comes back unchanged and untrimmed.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();

            char currChar = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == currChar)
                {
                    if (i == this.ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }

        public object Value
        {
            get { return (object)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
