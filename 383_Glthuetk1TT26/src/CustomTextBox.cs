/*
 * A one-character text box that lets the user set its content only to digits listed in InputMask.
 * Setting InputMask fills a private character array, and both the key-down and text-input handlers
 * check that array before they change Text. The text is replaced outright, never edited in place,
 * and Space toggles it between "1" and "0". A two-way binding in the constructor keeps the Value
 * property equal to Text on every change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

namespace Glthuetk1TT26
{
    public class CustomTextBox : TextBox
    {

        /// <summary>
        /// Changes to the mask go through OnInputMaskChanged, which rebuilds ValidChars. The
        /// default "" is the registered default and does not raise that callback.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask",typeof(string),typeof(CustomTextBox),new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));
        public CustomTextBox()
        {
            // Binds Value to this control's own Text with a PropertyChanged trigger, so Value
            // follows each keystroke rather than waiting for focus loss.
            this.SetBinding(CustomTextBox.ValueProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Upper-cased, trimmed characters of InputMask, in mask order; the key handlers and
        /// GetNextChar read it.
        /// </summary>
        private char[] validChars;
        private char[] ValidChars
        {
            get { return validChars; }
            set { validChars = value; }
        }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// Trims and upper-cases the new mask, so " 0123 " becomes the array '0','1','2','3'.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        /// <summary>
        /// Handles keys with no modifier as set-value commands, lets Shift through only for
        /// navigation and swallows every key pressed with any other modifier combination.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // Space toggles regardless of the mask: "1" becomes "0", and any other text,
                    // including empty, becomes "1".
                    case Key.Space:
                        {
                            e.Handled = true;
                            if (this.IsReadOnly)
                                return;
                            if (Text.Trim() == "1")
                                Text = "0";
                            else
                                Text = "1";
                            break;
                        }
                    case Key.NumPad0:
                    case Key.D0:
                        {
                            e.Handled = true;
                            if (this.IsReadOnly)
                                return;
                            // A digit key replaces the whole text only when the mask allows it;
                            // the key is marked handled either way, so a refused digit simply does
                            // nothing.
                            if (ValidChars.Contains('0'))
                                Text = "0";
                            break;
                        }
                    case Key.NumPad1:
                    case Key.D1:
                        {
                            e.Handled = true;
                            if (this.IsReadOnly)
                                return;
                            if (ValidChars.Contains('1'))
                                Text = "1";
                            break;

                        }

                    case Key.NumPad2:
                    case Key.D2:
                        {
                            e.Handled = true;
                            if (this.IsReadOnly)
                                return;
                            if (ValidChars.Contains('2'))
                                Text = "2";
                            break;

                        }

                    case Key.NumPad3:
                    case Key.D3:
                        {
                            e.Handled = true;
                            if (this.IsReadOnly)
                                return;
                            if (ValidChars.Contains('3'))
                                Text = "3";
                            break;

                        }

                    // Navigation and dialog keys stay unhandled so focus movement and
                    // default/cancel buttons still work.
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
            // Keeps the caret after the trimmed text with nothing selected, so the next key never
            // edits part of the value.
            SelectionStart = this.Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Typed text whose first character is not in the mask is blocked; the check is
            // case-sensitive against the upper-cased mask.
            if (!ValidChars.Contains(e.Text[0]))   
                e.Handled = true;
            else
                base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Cycles through the mask: blank input gives the first mask character, the last one wraps
        /// to the first, and a character not in the mask is returned unchanged. With mask "0123",
        /// "3" gives "0" and "1" gives "2".
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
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
