/*
 * Text box that holds a single choice from the character set given by InputMask. Typed characters
 * are limited to that set, digits 0 to 3 replace the whole text when the set allows them, and
 * Space steps through the set in order. Navigation keys pass through and other keys are swallowed.
 * After each key that reaches the end of the handler, the caret moves to the end of the trimmed
 * text.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace NorroRo
{
    public class MaskedBox : TextBox
    {
        
        #region Custom Properties
        public string InputMask   // Expected value to run the mask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Upper-cased, trimmed characters of InputMask, set only by OnInputMaskChanged; their
        /// order decides the Space cycle.
        /// </summary>
        private char[] ValidChars { get; set; }   // will hold values available from the mask

        #endregion
        #region Dependency Properties / Registers

        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(MaskedBox),
            new UIPropertyMetadata("", OnInputMaskChanged));

       
        #endregion
        #region On Events

        /// <summary>
        /// Runs when InputMask changes; a mask " 12a " gives the characters '1', '2' and 'A'.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as MaskedBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Alt alone or Control alone goes straight to the base handler and skips the caret
            // move below; combined modifiers fall to the last else and are swallowed.
            if (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            // Allow Tab, Enter, Escape, arrow and navigation keys:
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                    // arrows
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                        break;
                    // Space never inserts a space but replaces the text with the next mask
                    // character; in a read-only box it returns before the caret move and the base
                    // call.
                    case Key.Space:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        Text = GetNextChar(Text);
                        break;
                    case Key.D0: 
                    case Key.NumPad0:
                        e.Handled = true;
				        if (this.IsReadOnly)
					        return;
                        // A digit not in the mask is swallowed without changing the text, while
                        // one in the mask replaces the entire text instead of appending; digits 1
                        // to 3 below follow the same rule.
                        if (!ValidChars.Contains('0'))
                            break;
                        Text = "0";
                        break;
                    case Key.D1: 
                    case Key.NumPad1:
                        e.Handled = true;
				        if (this.IsReadOnly)
					        return;
                        if (!ValidChars.Contains('1'))
                            break;
                        Text = "1";
                        break;
                    case Key.D2: 
                    case Key.NumPad2:
                        e.Handled = true;
				        if (this.IsReadOnly)
					        return;
                        if (!ValidChars.Contains('2'))
                            break;
                        Text = "2";
                        break;
                    case Key.D3: 
                    case Key.NumPad3:
                        e.Handled = true;
				        if (this.IsReadOnly)
					        return;
                        if (!ValidChars.Contains('3'))
                            break;
                        Text = "3";
                        break;
                    // Every other unmodified key, including letters and Backspace, is marked
                    // handled.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // With Shift held, only the listed navigation keys pass and everything else is
                // marked handled.
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                    // arrows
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
            // don't care about other environments:
            else
            {
                e.Handled = true;
            }
                                               
			// Runs for every key that reaches this point, handled or not, and keeps the caret at
			// the end of the trimmed text.
			SelectionStart = Text.Trim().Length;
			SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // return if Invalid Character
            if (e.Text != "\r" && !ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        #endregion
        #region Helping Methods
        /// <summary>
        /// Returns the mask character after the first character of the current text, wrapping to
        /// the start. With mask "12A", empty text gives "1", "2" gives "A" and "A" gives "1"; text
        /// whose first character is not in the mask comes back unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();

            char c = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i=0; i<ValidChars.Length;i++)
            {
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i+1].ToString();
                }
            }

            return currentChar;
        }

        #endregion
    }
}
