/*
 * A WPF TextBox that limits its text to a set of allowed characters and, in one mode, works like a
 * picker that holds a single character. Setting InputMask builds the allowed-character array
 * through the property-changed callback. Each text change then posts a background pass that cuts
 * the text at the first character outside that array. Format switches behaviour: a "!" forces
 * upper-case casing, and an "M" makes the key and text-input handlers replace the whole text with
 * one allowed character or cycle through them with Space. Value is bound two-way to Text, so each
 * follows the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace SmOptions
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Registered with an empty-string default, so OnInputMaskChanged runs only once a
        /// different value is set; until then ValidChars stays empty and no filtering happens.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox),
            new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));

        /// <summary>
        /// _format is assigned only through the Format setter, and the key and text-input handlers
        /// read it on every event, so Format has to be set before the control receives input.
        /// </summary>
        string _format;

        /// <summary>
        /// Value has no change callback of its own; it changes only through the binding set up in
        /// the constructor or by direct assignment.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox),
                        new UIPropertyMetadata(null));
                        
        public CustomTextBox()
        {
            // Binds Value to this control's own Text, two-way with PropertyChanged as the trigger,
            // so each keystroke updates Value and assigning Value rewrites Text.
            this.SetBinding(CustomTextBox.ValueProperty,
            new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
        }


        public string Format 
        { 
            get 
            {
                return _format;
            } 
            set
            {
                _format = value;
                // A "!" anywhere in the format upper-cases typed letters, and any other format
                // resets casing to Normal; for example "M!" gives both single-character mode and
                // upper case.
                if (_format.Contains("!"))
                    this.CharacterCasing = CharacterCasing.Upper;
                else
                    this.CharacterCasing = CharacterCasing.Normal;
            }

        }

        /// <summary>
        /// Holds the upper-cased mask characters. An empty array means OnTextChanged does no
        /// filtering, and in "M" mode digit keys, E, V and typed text are all refused while Space
        /// leaves the text as it is.
        /// </summary>
        char[] _validChars = new char[0];
        private char[] ValidChars
        {
            get
            {
                return _validChars;
            }
            set
            {
                _validChars = value;
            }
        }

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

        /// <summary>
        /// Turns the mask into single characters by trimming, upper-casing and dropping commas, so
        /// "0,1,e" becomes ['0','1','E']. Characters are compared one at a time later, so a
        /// multi-character token such as "10" allows both '1' and '0'.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().Replace(",","").ToCharArray();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The check is posted at Background priority so it runs after the current change and
            // its handlers finish; assigning Text inside it raises this method again and posts
            // another pass.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>  
            { 
                if (ValidChars != null && ValidChars.Length > 0)
                {
                    for (int i = 0; i < Text.Length; i++)
                    {
                        if (!ValidChars.Contains(Text[i]))
                        {
                            // Everything from the first disallowed character onward is dropped,
                            // not just that one character: with mask "0,1", "01x1" becomes "01".
                            // The comparison is exact, so a lower-case letter matches only if
                            // CharacterCasing has already upper-cased it.
                            Text = Text.Remove(i);
                            return;
                        }
                    }
                }
            }));
            // The base handler runs at once, before the posted check, so TextChanged listeners see
            // the unfiltered text first.
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Acts only when Format contains "M"; in that mode keys choose the whole text instead of
        /// editing it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!_format.Contains("M"))
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            // Alt or Shift held alone passes the key to the base TextBox untouched.
            if (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        // Space cycles the text to the next mask character through GetNextChar.
                        Text = GetNextChar(Text);
                        break;
                    // Digit keys on either row replace the entire text with that digit, but only
                    // if the mask allows it. The key is swallowed either way, and a read-only box
                    // ignores it.
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('0'))
                            Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('1'))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('2'))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('3'))
                            Text = "3";
                        break;
                    case Key.D4:
                    case Key.NumPad4:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('4'))
                            Text = "4";
                        break;
                    case Key.D5:
                    case Key.NumPad5:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('5'))
                            Text = "5";
                        break;
                    case Key.D6:
                    case Key.NumPad6:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('6'))
                            Text = "6";
                        break;
                    case Key.D7:
                    case Key.NumPad7:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('7'))
                            Text = "7";
                        break;
                    case Key.D8:
                    case Key.NumPad8:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('8'))
                            Text = "8";
                        break;
                    case Key.D9:
                    case Key.NumPad9:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('9'))
                            Text = "9";
                        break;
                    // E and V follow the same rule as the digits.
                    case Key.E:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('E'))
                            Text = "E";
                        break;
                    case Key.V:
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('V'))
                            Text = "V";
                        break;
                    // Focus and navigation keys are left unhandled so that tabbing, Enter, Escape
                    // and the arrow keys keep working.
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Any other unmodified key, including letters, Backspace and Delete, is
                    // swallowed, so those keys cannot edit the text.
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
                // Ctrl or any combination of modifiers swallows the key, which also blocks
                // clipboard shortcuts such as Ctrl+V.
                e.Handled = true;
            }

            // Moves the caret to the end of the trimmed text with no selection after each key that
            // reaches this point.
            this.SelectionStart = Text.Trim().Length;
            this.SelectionLength = 0;
            base.OnPreviewKeyDown(e);

        }

        /// <summary>
        /// In "M" mode typed text is refused unless its first character is in the mask. This covers
        /// input that does reach TextInput, such as text typed with Shift held, which the key
        /// handler passed through.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!_format.Contains("M"))
            {
                base.OnPreviewTextInput(e);
                return;
            }
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns the mask character after the first character of the trimmed, upper-cased text,
        /// wrapping from the last back to the first. With mask "0,1,2", "2" gives "0" and "1" gives
        /// "2", and blank text gives "0". A character not in the mask, or an empty mask, returns
        /// the input unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "") return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            char tmpChar = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == tmpChar)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }
      
        /// <summary>
        /// Mirrors Text through the constructor binding, so reading it returns whatever the binding
        /// last pushed.
        /// </summary>
        public Object Value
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

        /// <summary>
        /// Plain storage: nothing in this control sets or reads it.
        /// </summary>
        string _oldValue;
        public string OldValue
        {
            get
            {
                return _oldValue;
            }
            set
            {
                _oldValue = value;
            }
        }
    }
}
