/*
 * A TextBox that holds one character chosen from the set given by InputMask. Setting InputMask
 * fills ValidChars. Digit keys 0 to 3 replace the whole text with that digit when the mask allows
 * it, and Space toggles the text between "1" and "0". Unmodified or shifted keys other than
 * navigation keys are swallowed, as are keys pressed with any other modifiers. Value is bound
 * two-way to the control's own Text, so each text change reaches Value and setting Value rewrites
 * Text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TNCNTK1
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Backing store for ValidChars. It stays null until InputMask gets a value that differs
        /// from its default "".
        /// </summary>
        private char[] c;
        public CustomTextBox()
        {
            // The binding's source is this control's Text and its target is Value. The
            // PropertyChanged trigger pushes each Text change into Value at once, not on focus
            // loss.
            SetBinding(ValueProperty, new Binding("Text")
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            });
        }

        #region "Dependency properties"

        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox),
             new UIPropertyMetadata("", OnInputMaskChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox),
             new UIPropertyMetadata(null));
        #endregion
        #region"Fields"
        private char[] ValidChars { get => c; set => c = value; }
        #endregion
        #region"Properties"
        /// <summary>
        /// This is the mask of  valid character. This represented as string array which gets converted to char array
        /// For example:  if a textbox takes only valid routing numbers (numbers between 0-3)  so a string "0123" is used.
        /// </summary>
        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion
        #region methods
        /// <summary>
        /// The mask is trimmed and upper-cased before splitting, so " 0123 " becomes
        /// ['0','1','2','3'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only exactly no modifier or exactly Shift count here. Ctrl, Alt or combinations fall
            // to the last else and swallow the key, which blocks shortcuts such as Ctrl+V.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // "1", ignoring surrounding spaces, becomes "0", and anything else, including
                    // empty text, becomes "1". This toggle does not consult ValidChars.
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (Text.Trim() == "1")
                            Text = "0";
                        else
                            Text = "1";
                        break;
                    // The key is marked handled even when the digit is not in the mask. The text
                    // is then replaced wholesale rather than typed in, so the box never holds more
                    // than this one digit.
                    case Key.D0:
                    case Key.NumPad0:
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
                    // These keys stay unhandled so focus movement, default and cancel buttons, and
                    // arrow navigation keep working.
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Letters, Backspace, Delete, digits above 3 and any other key are swallowed.
                    default:
                        e.Handled = true;
                        break;
                }

            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // With Shift held, only the same navigation keys pass, which keeps Shift+Tab
                // moving focus backward.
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
            // The caret is put at the end of the trimmed text after every key, handled or not.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A second filter for text that arrives as text input. Only the first character is checked
        /// against the mask.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

      

        /// <summary>
        /// Returns the mask character after the given one, wrapping at the end. With mask "0123":
        /// "3" gives "0", "1" gives "2", blank gives "0", and "X" (not in the mask) is returned
        /// unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();
            var testChar = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == testChar)
                {
                    if (i == ValidChars.Length - 1) //last item
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }
            return currentChar; //wasn't found
        }
        #endregion
    }
}
