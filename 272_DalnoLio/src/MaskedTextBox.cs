/*
 * Restricts a text editor to the characters listed in InputMask. Setting InputMask or
 * InputMaskSpliter rebuilds the shared _validChars set, which is the mask with separators removed
 * and upper-cased. OnTextChanged, OnKeyDown and GetNextChar all test input against that set. When
 * Format contains "M", an accepted key replaces the whole text, Space cycles through the allowed
 * characters, and Backspace and Delete are swallowed. A typed character whose case differs from
 * the mask is replaced by the mask's own spelling, and a "!" in Format upper-cases the text.
 */
using System;
 
using System.Windows;
 
 
using System.Windows.Controls;
 
using System.Windows.Input;
using Infragistics.Windows.Controls;
 
using Infragistics.Windows.Editors;
 
 using System.Windows.Threading;
namespace DalnoLio
{
    public class MaskedTextBox : XamTextEditor
    {
        /// <summary>
        /// Upper-cased allowed characters, built by the two mask callbacks. It stays null until one
        /// of them runs, and while it is null the text and key checks are skipped. For example,
        /// InputMask "Y,N" with separator "," gives "YN".
        /// </summary>
        private string _validChars;

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(string),
                typeof(MaskedTextBox), new UIPropertyMetadata(""));

        /// <summary>
        /// Separator between entries in InputMask, removed from the mask when _validChars is built.
        /// An empty separator keeps every mask character.
        /// </summary>
        public static readonly DependencyProperty InputMaskSpliterProperty =
            DependencyProperty.Register("InputMaskSpliter", typeof(string),                                          
                typeof(MaskedTextBox), 
                
                new UIPropertyMetadata(",", new PropertyChangedCallback(InputMaskSpliterChanged)));


        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string),
                typeof(MaskedTextBox), new UIPropertyMetadata(""
                , new PropertyChangedCallback(OnInputMaskChanged)));

        /// <summary>
        /// Registering a zero Margin as this type's default takes the place of the inherited margin
        /// for every instance that has no local value.
        /// </summary>
        static MaskedTextBox()
        {
            MarginProperty.OverrideMetadata(typeof(MaskedTextBox),new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));                 
        }                                           

          public MaskedTextBox()
        {
            // Clearing the error template stops WPF from drawing its validation adorner around the
            // editor.
            Validation.SetErrorTemplate(this, null);
        }
        public string Format
        {
            set { SetValue(FormatProperty, value); }
            get { return (string)GetValue(FormatProperty);  }
        }

        public string InputMaskSpliter
        {
            set { SetValue(InputMaskSpliterProperty, value); }
            get {  return (string)GetValue(InputMaskSpliterProperty);  }
        }


        private static void InputMaskSpliterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds from the current InputMask when only the separator changes, so the two
            // properties can be set in either order.
            string spliter = e.NewValue.ToString();
            (sender as MaskedTextBox)._validChars = (spliter.Length == 0 ? (sender as MaskedTextBox).InputMask : (sender as MaskedTextBox).InputMask.Replace(spliter, "")).ToUpper();
        }

        public string InputMask
        {
            set { SetValue(InputMaskProperty, value); }
            get { return (string)GetValue(InputMaskProperty); }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Example: separator "," and new mask "a,b" give "AB".
            string spliter = (sender as MaskedTextBox).InputMaskSpliter;
            (sender as MaskedTextBox)._validChars = (spliter.Length == 0 ? e.NewValue.ToString() : e.NewValue.ToString().Replace(spliter, "")).ToUpper();
        }

        protected override void OnTextChanged(string previousValue, string currentValue)
        {
            // With no mask set yet, text passes through unchecked apart from the "!" upper-casing.
            if (this._validChars == null)
            {
                base.OnTextChanged(previousValue, currentValue);
                if (this.Format.Contains("!")) this.Text = this.Text.ToUpper();
                return;
            }

            // The first failing character stops the loop, so at most one correction is queued per
            // change and the base handler is skipped.
            for (int i = 0; i < currentValue.Length; i++)
            {
                // Case-insensitive test: the character, upper-cased, must appear in _validChars.
                if (!this._validChars.Contains(currentValue[i].ToString().ToUpper()))
                {
                    // The revert to the previous text is queued at Background priority rather than
                    // assigned during this change notification.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        this.Text = previousValue; 
                    }));
                    return;
                }
                else if (!InputMask.Contains(currentValue[i].ToString()))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        // Replaces the whole text with the mask's spelling, found by a
                        // case-insensitive search. With mask "Y,N", typing "y" leaves "Y".
                        // Returning right after queuing keeps i fixed for the captured lambda.
                        this.Text = InputMask[InputMask.ToUpper().IndexOf(currentValue[i].ToString().ToUpper())].ToString();
                    }));
                    return;
                }
            }

            base.OnTextChanged(previousValue, currentValue);
            // A "!" anywhere in Format upper-cases the accepted text.
            if (this.Format.Contains("!")) this.Text = this.Text.ToUpper();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only formats containing "M" change key handling; all others go straight to the base
            // editor.
            if(this.Format.Contains("M"))
                switch (e.Key)
                {
                    case Key.Space:
                        // A read-only editor swallows Space, so Space neither cycles nor types a
                        // blank.
                        if (this.IsReadOnly)
                        {
                            e.Handled = true;
                            break;
                        }
                        e.Handled = true;
                        // Space steps to the next allowed character and parks the caret at the end
                        // with nothing selected.
                        this.Text = this.GetNextChar(this.Text);
                        this.SelectionStart = this.TextLength;
                        this.SelectionLength = 0;
                        break;
                    // Backspace and Delete are swallowed, so in "M" mode these keys cannot empty
                    // the text.
                    case Key.Back:
                    case Key.Delete:
                        e.Handled = true;
                        break;
                    default:
                        base.OnPreviewKeyDown(e);
                        break;
                }
            else
                base.OnPreviewKeyDown(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {


            // Filtering applies only in "M" mode with a mask set. It skips the keys that
            // IsNotProcessKey lists.
            if (this.Format.Contains("M") && this._validChars != null &&
                !this.IsNotProcessKey(e.Key))
            {
                // Alt (reported as Key.System) and Ctrl pass through to the base so shortcuts
                // still reach it.
                if (e.Key == Key.System || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                    base.OnKeyDown(e);
                else
                {
                    // Selecting everything first makes an accepted key replace the whole text
                    // instead of inserting next to it.
                    this.SelectAll();
                    // A key whose text is not in _validChars is dropped, and the selection
                    // collapses to the end.
                    if (!this._validChars.Contains(this.KeyToString(e.Key)))
                    {
                        e.Handled = true;
                        this.SelectionStart = this.TextLength;
                        this.SelectionLength = 0;
                    }
                    else
                        base.OnKeyDown(e);
                }
            }
            else
                base.OnKeyDown(e);
        }
        /// <summary>
        /// True for the keys the "M" filter leaves untouched: Return, Tab, Escape, Insert, Delete
        /// and F1 to F12.
        /// </summary>
        private bool IsNotProcessKey(Key code)
        {
            switch (code)
            {
                case Key.Return:
                case Key.Tab:
                case Key.Escape:
                case Key.Insert:
                case Key.Delete:
                case Key.F1:
                case Key.F2:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                case Key.F6:
                case Key.F7:
                case Key.F8:
                case Key.F9:
                case Key.F10:
                case Key.F11:
                case Key.F12:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Maps a key to the text it types for the test in OnKeyDown. Letter keys fall through to
        /// the enum name, so Key.A gives "A", matching the upper-cased _validChars.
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
                    // Shifted digits follow the US layout, and only when Shift is the sole
                    // modifier; Shift+Ctrl+1 still gives "1".
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return ")";
                    return "0";
                case Key.D1:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "!";
                    return "1";
                case Key.D2:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "@";
                    return "2";
                case Key.D3:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "#";
                    return "3";
                case Key.D4:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "$";
                    return "4";
                case Key.D5:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "%";
                    return "5";
                case Key.D6:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "^";
                    return "6";
                case Key.D7:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "&";
                    return "7";
                case Key.D8:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "*";
                    return "8";
                case Key.D9:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) return "(";
                    return "9";
                default:
                    return code.ToString();
            }
        }

        /// <summary>
        /// Returns the allowed character that follows the text's first non-blank character,
        /// wrapping to the start. With _validChars "YN", "N" gives "Y", and blank text also gives
        /// "Y".
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            // With no mask, or an empty one, the text is returned as it is.
            if (this._validChars == null || this._validChars.Length == 0) return currentChar;
            char[] vs = this._validChars.ToCharArray();
            if (currentChar.Trim() == "") return vs[0].ToString();
            // Only the first character after trimming counts, compared upper-cased.
            char cur = currentChar.Trim().ToUpper().ToCharArray()[0];

            // The first match wins, so a character listed twice always steps from its first
            // position.
            for (int i = 0; i < vs.Length; i++)
            {
                if (vs[i] == cur)
                {
                    if (i == vs.Length - 1)
                        return vs[0].ToString();
                    else
                        return vs[i + 1].ToString();
                }
            }
            // If the first character is not allowed, the text is returned unchanged and Space has
            // no effect.
            return currentChar;
        }
    }
}
