using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Data;

namespace Glcd1dv
{
    /// <summary>
    /// Text box that holds a single character taken from InputMask; keys set or cycle the whole
    /// text rather than inserting into it.
    /// </summary>
    public class CustomTextBox : TextBox
    {
        public CustomTextBox()
        {
            // Determines whether the binding will be triggered after each key pressed (PropertyChanged) OR when the control looses focus (LostFocus)
            System.Windows.Data.Binding valueBinding = new System.Windows.Data.Binding("Text");
            // Binds Value to this box's own Text, updating on every keystroke so Value follows
            // each change and not only on lost focus.
            valueBinding.Source = this;
            valueBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            valueBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.SetBinding(CustomTextBox.ValueProperty, valueBinding);
            ValidChars = new char[0];
        }

        #region Properties

        // A string that will define the rule for the format it will apply
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register(
          "InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        // Contains the list of valid characters, according to the mask applied
        private char[] ValidChars { get; set; }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        // Triggered when the InputMask property gets changed, in order to save the list of valid characters
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A mask such as "a,b,c" becomes ['A','B','C']: commas are dropped and letters
            // upper-cased. Only a change of InputMask sets ValidChars, so it stays empty until the
            // mask is given a value other than the default.
            Char[] validChars = (e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray());

            CustomTextBox senderAsCustomControl = sender as CustomTextBox;
            senderAsCustomControl.ValidChars = validChars;
        }

        #endregion

        // Triggered when user presses a key, in order to check if it's not a control key
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With no modifier, only navigation and confirm keys pass through untouched; every
            // other key is marked handled here.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None)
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

                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly)
                            return;

                        Text = GetNextChar(Text);
                        break;

                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly)
                            return;

                        // A digit key replaces the whole text with that digit, and only if the
                        // mask allows it; otherwise nothing changes.
                        if (ValidChars.Contains('0'))
                            Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly)
                            return;

                        if (ValidChars.Contains('1'))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly)
                            return;

                        if (ValidChars.Contains('2'))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly)
                            return;

                        if (ValidChars.Contains('3'))
                            Text = "3";
                        break;

                    // Any other unmodified key is swallowed.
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
                // Ctrl and Alt combinations are all blocked, so shortcuts such as paste never
                // reach the box.
                e.Handled = true;
            }

            // After every key the caret is moved to the end of the trimmed text.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        // Triggered when the 'Space' key is pressed (and valid), in order to rotate through the valid characters list
        private string GetNextChar(string currentChar)
        {
            // Empty text starts the cycle at the first valid character. With mask "A,B,C", "B"
            // gives "C" and "C" wraps to "A". Only the first character of the trimmed, upper-cased
            // text is compared, and text not found in the mask is returned unchanged.
            if (currentChar.Trim() == "")
                return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;

            char charAtBack = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == charAtBack)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }

        #region Prevent Unwanted Characters

        // Triggered when user is about to write a new letter, in order to check if it's part of the ValidChars
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is checked against the mask.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        #endregion

        #region DependencyProperty - Value

        // Used so the mask doesn't get broke when a value is programmatically defined, or when data is defined through DataBinding
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        public object Value
        {
            get { return (object)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion
    }
}
