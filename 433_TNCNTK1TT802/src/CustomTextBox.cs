/*
 * A single-character WPF text box whose allowed characters come from the InputMask string. Setting
 * InputMask fills a private character set that both key and text-input filtering check. Keys are
 * mostly intercepted in preview handlers, so a permitted key replaces the whole text rather than
 * inserting at the caret. Value is bound two-way to Text, so reading or binding Value gives the
 * same content as Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;

namespace TNCNTK1_TT80_2
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Default is an empty mask, so until a mask is set the character set is empty and every
        /// digit key and text input is rejected.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        public CustomTextBox()
            : base()
        {
            // The binding's source is the control itself, so Value and Text stay in step on every
            // keystroke in either direction.
            SetBinding(CustomTextBox.ValueProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
            ValidChars = new char[0];
        }

        private char[] ValidChars { get; set; }

        public string InputMask
        {
            get { return (string)GetValue(CustomTextBox.InputMaskProperty); }
            set { SetValue(CustomTextBox.InputMaskProperty, value); }
        }

        /// <summary>
        /// The mask is trimmed and upper-cased before splitting, for example " 01 " becomes the
        /// characters '0' and '1'.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier keys, navigation keys pass through and everything else is consumed
            // here. Shift allows only a smaller navigation set. Any other modifier blocks the key
            // entirely.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;

                    // Space toggles between "1" and anything else without consulting the mask, so
                    // "1" becomes "0" and "0", "" or "2" becomes "1".
                    case Key.Space:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (Text.Trim() == "1")
                        {
                            Text = "0";
                        }
                        else
                        {
                            Text = "1";
                        }
                        break;

                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        // A digit is accepted only if the mask contains it, and it replaces the
                        // existing text instead of being appended.
                        if (ValidChars.Contains('0')) Text = "0";
                        break;

                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('1')) Text = "1";
                        break;

                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('2')) Text = "2";
                        break;

                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('3')) Text = "3";
                        break;

                    // Any key not listed, including Backspace and Delete, is swallowed.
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
            // After each key the caret is moved to the end of the trimmed text with no selection,
            // so the next replacement acts on the whole value.
            this.SelectionStart = Text.Trim().Length;
            this.SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is tested against the mask.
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

            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }

        public object Value
        {
            get { return (object)GetValue(CustomTextBox.ValueProperty); }
            set { SetValue(CustomTextBox.ValueProperty, (object)value); }
        }
    }
}
