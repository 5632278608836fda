/*
 * A WPF text box that restricts typing to the characters of its InputMask and mirrors its own Text
 * into a bindable Value property. Setting InputMask fills the private ValidChars array, and both
 * keyboard hooks check key presses against that array. In OnPreviewKeyDown, an allowed digit key
 * or Space replaces the whole text rather than inserting a character, and the caret is then pushed
 * to the end. The constructor's self-binding keeps Value equal to Text on every change, so outside
 * code can bind to Value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TNCNTK1_TT92_2
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Its change callback turns every new mask into ValidChars.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register( "InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));
        /// <summary>
        /// The constructor binds this property to Text, so it normally holds the current text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));
        /// <summary>
        /// Holds the trimmed, upper-cased mask characters. Both key handlers search it on each key
        /// press.
        /// </summary>
        private char[] m_ValidChars;

        public CustomTextBox() //khi ta kế thừa từ Text box, wpf ko hỗ trợ binding nên ta buộc phải lấy property text của textbox và đưa
        {
            // Binding Value to this control's own Text with TwoWay and PropertyChanged makes Value
            // follow each edit immediately, and writing Value also changes Text.
            Binding binding = new Binding("Text");
            binding.Source = this;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.TwoWay;

            this.SetBinding(ValueProperty, binding);
        }
        private char[] ValidChars
        {
            get { return m_ValidChars; }
            set { m_ValidChars = value; }
        }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            //Mỗi khi thuộc tính Input Mask thay đổi thì lấy giá trị mới gán vào 1 uiProperty có tên ValisChar
            var textbox = sender as CustomTextBox;
            // Trimmed and upper-cased before splitting, so a mask of " 0123 " gives the four
            // characters '0','1','2','3'.
            textbox.ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) //Windows.input.keyeventargs
        {
            // With no modifier keys, arrows, Tab, Enter and Escape pass through, digits 0 to 3 and
            // Space are handled here, and every other key is swallowed.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape: break;
                    case Key.D0:
                    case Key.NumPad0:
                        // Marked handled before the read-only check, so the key never reaches the
                        // base TextBox even when nothing is changed.
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('0'))
                            Text = "0";

                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1'))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('2'))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('3'))
                            Text = "3";
                        break;
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // Space toggles the value: "1" becomes "0", and anything else, including
                        // empty text, becomes "1".
                        if (Text.Trim() == "1")
                            Text = "0";
                        else
                            Text = "1";

                        break;
                    default: e.Handled = true; break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape: break;
                    default: e.Handled = true; break;
                }
            }
            else
            {
                // Any other modifier combination, such as Ctrl or Alt, blocks the key entirely.
                e.Handled = true;
            }
            // Runs for every key, so after a digit is set, the caret sits after the trimmed text
            // with nothing selected.
            this.SelectionStart = Text.Trim().Length;
            this.SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e) //Windows.input.textcomposi...
        {
            // Text input whose first character is not in the mask is discarded before the base
            // TextBox sees it.
            if (!this.ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);            
        }

        /// <summary>
        /// Cycles through the mask. Empty input gives the first character, and a match gives the
        /// next one, wrapping at the end. For the mask "0123", "1" gives "2" and "3" gives "0".
        /// Input not found in the mask is returned unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return this.ValidChars[0].ToString();

            // Only the first character of the trimmed, upper-cased input is compared, matching the
            // upper-cased mask.
            char ch = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < this.ValidChars.Length; i++)
            {
                if (this.ValidChars[i] == ch)
                {
                    if (i == this.ValidChars.Length - 1)
                        return this.ValidChars[0].ToString();
                    else
                        return this.ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }

        /// <summary>
        /// CLR wrapper for ValueProperty. Because of the self-binding, setting it also rewrites
        /// Text.
        /// </summary>
        public object Value
        {
            get { return GetValue((DependencyProperty)ValueProperty); }
            set { SetValue((DependencyProperty)ValueProperty, value); }
        }
    }
}
