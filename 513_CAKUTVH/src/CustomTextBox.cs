/*
 * A text box that limits input to the characters named in InputMask and lets the user choose one
 * value with single keys. Setting InputMask fills ValidChars through the change callback. The
 * key-down override blocks most keys, steps the text through ValidChars on Space and replaces the
 * whole text with the digits 0 to 3 when the mask allows them. The text-input override drops
 * characters that are not in the mask, and Value is bound to Text so the two stay in step.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
namespace CAKUTVH
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// The default "" does not raise OnInputMaskChanged, so ValidChars stays the empty array
        /// from its initializer until a mask is set.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));


        public static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        char[] validChars = new char[0];

        public CustomTextBox()
            : base()
        {
            // With TwoWay binding and the PropertyChanged trigger, each change to Text updates
            // Value at once, and writing Value rewrites Text.
            SetBinding(ValueProperty, new Binding
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath(TextProperty)
            });
        }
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
        /// Trim runs before the commas are removed, so only the outer spaces go: " a,b,1 " becomes
        /// "A,B,1", then "AB1". Because the mask is uppercased, OnPreviewTextInput later rejects
        /// lowercase letters.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                    case Key.Escape:
                        break;
                    // Space steps to the next mask character instead of typing a space. A
                    // read-only box returns here, which skips the caret reset and the base call
                    // below.
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        Text = GetNextChar(Text);
                        break;
                    // A digit replaces the whole text rather than being inserted, and only when
                    // that digit is in the mask; otherwise the key is swallowed and nothing
                    // changes.
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if(ValidChars.Contains('0'))
                        Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (ValidChars.Contains('1'))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (ValidChars.Contains('2'))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (ValidChars.Contains('3'))
                            Text = "3";
                        break;
                    case Key.Left:

                        break;
                    case Key.Up:
                        break;
                    case Key.Right:
                        break;
                    case Key.Down:
                        break;
                    // PageUp, PageDown, End and Home fall through to default and are blocked like
                    // any other key.
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                    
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
            // The caret moves to the end of the trimmed text with nothing selected; base still
            // runs even when the key was marked handled.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);

        }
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
        /// Blank text yields the first mask character. Otherwise the first character, uppercased,
        /// is looked up in ValidChars and the next one is returned, wrapping at the end: with the
        /// mask "0,1,2", "1" gives "2" and "2" gives "0". Text whose first character is not in the
        /// mask comes back unchanged.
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
                    if ((i + 1) == ValidChars.Length)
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
