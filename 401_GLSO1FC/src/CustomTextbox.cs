/*
 * A WPF text box that takes only one character from a set given by InputMask, so the field behaves
 * like a small picker. Setting InputMask fills the allowed-character array through the
 * property-changed callback. The key handler lets the Space key cycle through that set and lets
 * keys 0 to 3 replace the whole text. It passes navigation keys through and swallows every other
 * key. Value is kept in step with Text by a binding made in the constructor, so consumers can read
 * or bind either one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;

namespace GLSO1FC
{
    public class CustomTextBox : TextBox
    {
        #region Dependency Properties

        /// <summary>
        /// The mask is a comma-separated list of allowed characters. It defaults to an empty
        /// string, which leaves no character allowed.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
         DependencyProperty.Register("InputMask",
         typeof(string),
         typeof(CustomTextBox),
         new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));

        /// <summary>
        /// It has no default value of its own, because the constructor binds it to Text at once.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value",
        typeof(object),
        typeof(CustomTextBox),
        new UIPropertyMetadata(null));

        #endregion

        public CustomTextBox()
        {
            // A two-way binding on the control's own Text, updated on every change. Value
            // therefore always tracks what is typed, and setting Value writes back into Text.
            this.SetBinding(CustomTextBox.ValueProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
            this.TextAlignment = TextAlignment.Right;
        }

        #region Private Members

        /// <summary>
        /// It starts as an empty array rather than null, so the Contains and Length checks below
        /// work before any mask is set.
        /// </summary>
        private Char[] _ValidChars = new Char[0];
        /// <summary>
        /// Stays empty until InputMask changes from its default, because only OnInputMaskChanged
        /// fills it.
        /// </summary>
        private Char[] ValidChars
        {
            set
            {
                _ValidChars = value;
            }
            get
            {
                return _ValidChars;
            }
        }

        #endregion

        #region Public Properties
        public string InputMask
        {
            get
            {
                return (string)GetValue(InputMaskProperty);
            }
            set
            {
                SetValue(InputMaskProperty, value);
            }
        }

        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        #endregion

        #region Dependency Properties Event Handlers

        /// <summary>
        /// Example: a mask of "0,1,2" is trimmed, stripped of commas and upper-cased, giving the
        /// chars '0', '1', '2'. Upper-casing matches GetNextChar, which compares the upper-cased
        /// text.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomTextBox ctb = sender as CustomTextBox;
            ctb.ValidChars = e.NewValue.ToString().Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        #endregion

        #region Overridden Events

        /// <summary>
        /// Without modifiers, only Space, the digit keys 0 to 3 and navigation keys do anything.
        /// Shift allows only navigation keys, and any other modifier blocks the key. Backspace,
        /// Delete and letters fall to the default branch and are swallowed, so the text changes
        /// only by cycling or by a digit.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // Space moves to the next allowed character, wrapping to the first one.
                        Text = GetNextChar(Text);
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        // A digit replaces the whole text instead of being inserted, and only if
                        // the mask allows it. The key is marked handled either way, so a
                        // disallowed digit does nothing.
                        if (ValidChars.Contains('0')) Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1')) Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('2')) Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('3')) Text = "3";
                        break;
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                        break;
                    default: e.Handled = true; break;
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
                    default: e.Handled = true; break;
                }
            }
            else
            {
                e.Handled = true;
            }

            // After every key the caret is put at the end of the trimmed text, with nothing
            // selected.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Composed text is accepted only when its first character is in the allowed set. With an
        /// empty mask, all text input is blocked.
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

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the character after the current one in the mask, wrapping at the end. Example
        /// with the mask "0123": empty text gives "0", "1" gives "2", "3" gives "0". Text whose
        /// first character is not in the mask, such as "X", comes back unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {

            if (currentChar.Trim() == "") return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            char ch;

            ch = currentChar.Trim().ToUpper().ToCharArray()[0];

            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == ch)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();

                    return ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }

        #endregion
    }
}
