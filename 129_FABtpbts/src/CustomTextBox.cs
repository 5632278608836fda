/*
 * A TextBox that accepts only a chosen set of characters and exposes its text through the Value
 * dependency property. The constructor binds Value two-way to the box's own Text and updates it on
 * every change, so Value follows typing and setting Value rewrites Text. Setting InputMask fills
 * ValidChars, which both preview handlers check: OnPreviewKeyDown replaces the whole text on the
 * digit keys 0 to 3 and on Space, and OnPreviewTextInput drops any typed character that is not in
 * the mask. After each key press the caret moves to the end of the trimmed text.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Data;

namespace FABtpbts
{
    public class CustomTextBox : TextBox
    {
        public CustomTextBox() : base()
        {
            SetBinding(
                CustomTextBox.ValueProperty,
                new Binding()
                {
                    Path = new PropertyPath("Text"),
                    Source = this,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay
                }
            );
        }

		/// <summary>
		/// Starts empty, so until InputMask is set, Contains fails for every character and both
		/// handlers reject all digit and text input.
		/// </summary>
		char[] validChars = new char[0];
        private char[] ValidChars
        {
            get { return validChars; }
            set { validChars = value; }
        }

        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// The mask is trimmed and upper-cased before it is split into characters, so a mask of "
        /// 01 " becomes ['0','1'] and "abc" becomes ['A','B','C'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
						break;
					
						// Space toggles the text and does not consult the mask: " 1 " becomes "0",
						// while "0", "2" or an empty box becomes "1".
						case Key.Space:
							e.Handled = true;
							if(IsReadOnly) return;
							if(Text.Trim() == "1") Text="0"; else Text="1";
							break;
						
						// A digit key replaces the whole text with that single digit, but only
						// when the mask contains it. The key is marked handled either way, so
						// default editing never sees it. D4 to D9 fall to the default branch and
						// are dropped.
						case Key.D0:
						case Key.NumPad0:
							e.Handled = true;
							if(IsReadOnly) return;
							if(ValidChars.Contains('0')) Text="0";
							break;
						
						case Key.D1:
						case Key.NumPad1:
							e.Handled = true;
							if(IsReadOnly) return;
							if(ValidChars.Contains('1')) Text="1";
							break;
							
						case Key.D2:
						case Key.NumPad2:
							e.Handled = true;
							if(IsReadOnly) return;
							if(ValidChars.Contains('2')) Text="2";
							break;
							
						case Key.D3:
						case Key.NumPad3:
							e.Handled = true;
							if(IsReadOnly) return;
							if(ValidChars.Contains('3')) Text="3";
							break;
							
						case Key.Left: case Key.Up: case Key.Right: case Key.Down: case Key.PageUp: case Key.PageDown: case Key.End: case Key.Home: 
						break;
                    // Any other unmodified key is swallowed, including letters, Backspace and
                    // Delete, so the text changes only through the digit and Space cases above.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // With Shift alone held, only Tab, Enter, Escape and the four arrows pass through,
                // which keeps Shift+Tab navigation and Shift+arrow selection working.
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
                // Any other modifier combination, such as Ctrl or Alt, is swallowed outright.
                e.Handled = true;
            }
            // Runs for every key before the base handler and clears the selection. It uses the
            // trimmed length, so with text "1 " the caret lands at index 1, before the trailing
            // space.
            this.SelectionStart = Text.Trim().Length;
            this.SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composition is checked against the upper-cased mask,
            // so a lowercase letter is rejected even when its capital is in the mask.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
                base.OnPreviewTextInput(e);
        }

        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars[0].ToString();
            char passedChar = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == passedChar)
                {
                    if (i == (ValidChars.Length - 1)) return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }
            return currentChar;
        }

        /// <summary>
        /// Typed as object and registered without a change callback; its value comes only from the
        /// Text binding set up in the constructor.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata((PropertyChangedCallback)null));
        #region Add Value
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion
    }
}
