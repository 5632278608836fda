/*
 * A text box that accepts only the characters listed in its InputMask and exposes its text through
 * a Value dependency property. Setting InputMask fills ValidChars, and both keyboard overrides
 * check against it. With no modifier held, the digit keys 0–3 replace the whole text with that
 * digit if the mask allows it, and Space toggles the text between "1" and "0". Navigation keys
 * pass through, and every other key is swallowed. After each key press handled by
 * OnPreviewKeyDown, the caret is moved to the end of the text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;

namespace Glthuetk2TT28
{
    public class CustomTextBox : TextBox
    {
        public CustomTextBox()
        {
            // Value is bound two-way to this box's own Text and updates on every keystroke, so
            // Value always mirrors the text and assigning Value rewrites Text.
            this.SetBinding(CustomTextBox.ValueProperty,
                new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
        }

        #region Fields

        /// <summary>
        /// Holds the upper-cased mask characters that all filtering checks against. It is empty
        /// until InputMask is set, and while it is empty every digit key and every piece of typed
        /// text is rejected.
        /// </summary>
        private char[] ValidChars { get; set; } = new char[0];

        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata(""
                                        , new PropertyChangedCallback(OnInputMaskChanged)
                                            ));
        public string InputMask
        {
            set
            {
                this.SetValue(CustomTextBox.InputMaskProperty, value);
            }
            get
            {
                return (String)this.GetValue(CustomTextBox.InputMaskProperty);
            }
        }

        /// <summary>
        /// The mask is trimmed and upper-cased. The default "" never triggers this callback, so
        /// ValidChars stays empty until InputMask is assigned.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        #endregion

        #region Phim Tat
        /// <summary>
        /// The whole text is replaced rather than edited: at most one allowed digit or a 1/0 toggle
        /// can be entered, and all other keys are marked handled.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // Navigation keys are left unhandled so that focus movement, Enter and Escape
                    // keep working.
                    case (Key.Tab):
                    case (Key.Return):
                    case (Key.Escape):
                    case (Key.Left):
                    case (Key.Up):
                    case (Key.Right):
                    case (Key.Down):
                        break;
                    // A digit replaces the entire text instead of inserting at the caret. For
                    // example, with mask "0123" and text "2", pressing 3 gives "3". With mask
                    // "01", pressing 3 leaves the text unchanged, but the key is still consumed.
                    case (Key.D0):
                    case (Key.NumPad0):
                        e.Handled = true;
                        // In read-only mode this return also skips the caret reset and the base
                        // call below.
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('0')) 
                        {
                            Text = "0";
                        }
                        break;
                    case (Key.D1):
                    case (Key.NumPad1):
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('1'))
                        {
                            Text = "1";
                        }
                        break;
                    case (Key.D2):
                    case (Key.NumPad2):
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('2'))
                        {
                            Text = "2";
                        }
                        break;
                    case (Key.D3):
                    case (Key.NumPad3):
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        if (ValidChars.Contains('3'))
                        {
                            Text = "3";
                        }
                        break;
                    case (Key.Space):
                        e.Handled = true;
                        if (this.IsReadOnly) return;
                        // Space ignores the mask. " 1 " trims to "1" and becomes "0", while "0",
                        // "" or any other text becomes "1".
                        if (Text.Trim() == "1") { Text = "0"; } else { Text = "1"; }
                        break;
                    default:
                        // Every other unmodified key is blocked, including Backspace and Delete,
                        // so text can only change through the cases above or through assigning
                        // Value.
                        e.Handled = true;
                        break;
                }
            }
            else
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // With Shift held, only navigation keys such as Shift+Tab pass.
                    switch (e.Key)
                    {
                        case (Key.Tab):
                        case (Key.Return):
                        case (Key.Escape):
                        case (Key.Left):
                        case (Key.Up):
                        case (Key.Right):
                        case (Key.Down):
                            break;
                        default:
                            e.Handled = true;
                            break;
                    }
                }
                else
                {
                    // Any other modifier combination, such as Ctrl or Alt, blocks the key
                    // entirely.
                    e.Handled = true;
                }
            // The caret goes after the trimmed text with nothing selected, so trailing spaces sit
            // past the caret.
            SelectionStart = this.Text.Trim().Length;
            SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            // The check uses only the first character and is case-sensitive against the
            // upper-cased mask. With mask "ab", typing "A" passes but typing "a" is rejected.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the mask character after the current one and wraps from the last back to the
        /// first. For example, with mask "012", "2" gives "0". Blank input yields the first mask
        /// character, and a character not in the mask is returned unchanged.
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
            {
                return ValidChars[0].ToString();
            }
            char old = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == old)
                {
                    if (i == ValidChars.Length - 1)
                    {
                        return ValidChars[0].ToString();
                    }
                    else
                    {
                        return ValidChars[i + 1].ToString();
                    }
                }
            }
            return currentChar;
        }

        #endregion

        #region Properties

        /// <summary>
        /// An untyped mirror of Text, kept in sync by the binding set up in the constructor.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox),
            new UIPropertyMetadata(null));
        #endregion
    }
}
