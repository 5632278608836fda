/*
 * Restricts a text editor to the characters of InputMask, a list joined by InputMaskSpliter, under
 * two Format flags: "!" upper-cases the text, and "M" makes each key replace the whole text with
 * one allowed character, with Space stepping to the next. _validChars is the mask with its
 * separators removed and upper-cased. It is recomputed whenever either property changes and stays
 * null until then, which turns all filtering off. OnTextChanged checks each new text and corrects
 * it through the dispatcher, while the key handlers apply the "M" behaviour before the text
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace JalroTra
{
    public class MaskedTextBox : XamTextEditor
    {
        /// <summary>
        /// Format is read by substring, so "!" or "M" anywhere in the string switches its behaviour
        /// on.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(MaskedTextBox), new UIPropertyMetadata(""));
        /// <summary>
        /// For example, InputMask "A,B,C" with the default "," separator gives _validChars "ABC".
        /// </summary>
        public static readonly DependencyProperty InputMaskSpliterProperty = DependencyProperty.Register("InputMaskSpliter", typeof(string), typeof(MaskedTextBox), new UIPropertyMetadata(",", InputMaskSpliterChanged));
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(MaskedTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        /// <summary>
        /// Null means no mask has been set; a mask explicitly set to empty gives "", against which
        /// every typed character fails.
        /// </summary>
        private string _validChars = null;

        public MaskedTextBox()
        {
            Margin = new Thickness(0, 0, 0, 0);
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string InputMaskSpliter
        {
            get { return (string)GetValue(InputMaskSpliterProperty); }
            set { SetValue(InputMaskSpliterProperty, value); }
        }

        private static void InputMaskSpliterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as MaskedTextBox)._validChars = (sender as MaskedTextBox).InputMask.Replace(e.NewValue.ToString(), "").ToUpper();
        }
        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as MaskedTextBox)._validChars = e.NewValue.ToString().Replace((sender as MaskedTextBox).InputMaskSpliter, "").ToUpper();
        }

        /// <summary>
        /// Each character must appear in _validChars, ignoring case, or the text reverts to
        /// previousValue. A character allowed only in the other case is replaced by the mask's own
        /// form: with InputMask "A,B", typing "a" passes the first check, fails
        /// InputMask.Contains("a"), and the whole text becomes "A".
        /// </summary>
        protected override void OnTextChanged(string previousValue, string currentValue)
        {
            if (_validChars == null)
            {
                base.OnTextChanged(previousValue, currentValue);
                // Setting Text here raises OnTextChanged again; the already upper-cased text then
                // passes through with no further change.
                if (Format.Contains("!"))
                {
                    Text = Text.ToUpper();
                }
                return;
            }

            for (int i = 0; i < currentValue.Length; i++)
            {
                if (!(_validChars.Contains(currentValue[i].ToString().ToUpper())))
                {
                    // Deferred at Background priority so the reset runs after the current text
                    // change has finished rather than inside it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { Text = previousValue; }));
                    return;
                }

                if (!(InputMask.Contains(currentValue[i].ToString())))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        Text = InputMask[InputMask.ToUpper().IndexOf(currentValue[i].ToString().ToUpper())].ToString();
                    }));
                    return;
                }
            }

            base.OnTextChanged(previousValue, currentValue);
            if (Format.Contains("!"))
            {
                Text = Text.ToUpper();
            }
        }

        /// <summary>
        /// In "M" mode Space never reaches the editor: a read-only control ignores it, otherwise
        /// the text becomes the next allowed character and the caret moves to the end.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && Format.Contains("M"))
            {
                if (IsReadOnly)
                {
                    e.Handled = true;
                    return;
                }
                e.Handled = true;
                this.Text = GetNextChar(Text);
                this.SelectionStart = this.TextLength;
                this.SelectionLength = 0;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Filtering applies only in "M" mode with a mask set; function, navigation, Alt (reported
        /// as Key.System) and Ctrl keys pass through untouched.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!(Format.Contains("M"))
                || _validChars == null 
                || IsNotProcessKey(e.Key))
            {
                base.OnKeyDown(e);
                return;
            }

            if (e.Key == Key.System || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                base.OnKeyDown(e);
                return;
            }

            // Selecting all first lets the typed character replace the entire text. A rejected key
            // is swallowed and the caret is moved to the end; key names such as Back pass only
            // when _validChars contains them as a substring.
            SelectAll();
            if (!(_validChars.Contains(KeyToString(e.Key))))
            {
                e.Handled = true;
                this.SelectionStart = this.TextLength;
                this.SelectionLength = 0;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Lists the keys that OnKeyDown hands to the base class without any mask check.
        /// </summary>
        private bool IsNotProcessKey(Key code)
        {
            if (code == Key.Return || code == Key.Tab 
                || code == Key.Escape || code == Key.Insert 
                || code == Key.Delete || code == Key.F1 
                || code == Key.F2 || code == Key.F3 
                || code == Key.F4 || code == Key.F5 
                || code == Key.F6 || code == Key.F7 
                || code == Key.F8 || code == Key.F9 
                || code == Key.F10 || code == Key.F11 || code == Key.F12)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a key into the text compared with _validChars; shifted digits follow the US
        /// layout, and Modifiers must equal Shift alone, so Ctrl+Shift+1 gives "1". Other keys fall
        /// back to the enum name, for example Key.A gives "A", which matches the upper-cased
        /// _validChars.
        /// </summary>
        private string KeyToString(Key code)
        {
            switch (code)
            {
                case Key.NumPad0:
                    return "0";
                case Key.NumPad1:
                    return "1";
                case Key.NumPad2:
                    return "2";
                case Key.NumPad3:
                    return "3";
                case Key.NumPad4:
                    return "4";
                case Key.NumPad5:
                    return "5";
                case Key.NumPad6:
                    return "6";
                case Key.NumPad7:
                    return "7";
                case Key.NumPad8:
                    return "8";
                case Key.NumPad9:
                    return "9";
                case Key.Multiply:
                    return "*";
                case Key.D0:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return ")";
                    }
                    return "0";
                case Key.D1:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "!";
                    }
                    return "1";
                case Key.D2:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "@";
                    }
                    return "2";
                case Key.D3:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "#";
                    }
                    return "3";
                case Key.D4:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "$";
                    }
                    return "4";
                case Key.D5:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "%";
                    }
                    return "5";
                case Key.D6:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "^";
                    }
                    return "6";
                case Key.D7:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "&";
                    }
                    return "7";
                case Key.D8:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "*";
                    }
                    return "8";
                case Key.D9:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return "(";
                    }
                    return "9";
                default:
                    return code.ToString();
            }
        }

        /// <summary>
        /// Steps through _validChars using only the first non-space character of the text,
        /// upper-cased: with "ABC", "b" gives "C", "C" wraps to "A", blank text gives "A", and a
        /// character not found leaves the text unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {

            if (_validChars == null || _validChars.Length == 0)
            {
                return currentChar;
            }
            char[] chars = _validChars.ToCharArray();
            if (currentChar.Trim() == "")
            {
                return chars[0].ToString();
            }
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == c)
                {
                    if (i == chars.Length - 1)
                    {
                        return chars[0].ToString();
                    }
                    else
                    {
                        return chars[i + 1].ToString();
                    }
                }
            }
            return currentChar;
        }
    }
}
