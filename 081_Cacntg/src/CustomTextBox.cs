/*
 * A TextBox that holds a single character chosen from its InputMask string. Space cycles to the
 * next allowed character, the keys 0 to 3 replace the text with that digit if the mask contains
 * it, and most other keys are swallowed. Setting InputMask trims and upper-cases it into
 * ValidChars, which both OnPreviewKeyDown and GetNextChar read. Arrow keys, Tab, Return and Escape
 * pass through, and so does any key pressed with Alt alone or Control alone.
 */
using System; 
using System.Linq; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input; 

namespace Cacntg 
{ 
    // khai báo lớp 
    public class CustomTextBox : TextBox 
    { 
        // Dependency Property
        public static readonly DependencyProperty InputMaskProperty = 
           DependencyProperty.Register("InputMask", typeof(string), 
            typeof(CustomTextBox), new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));
        public string InputMask       
        { 
            get { return (string)GetValue(InputMaskProperty); }
               set { SetValue(InputMaskProperty, value); } 
        } 
        
        /// <summary>
        /// Starts empty so key handling works before any mask is set; with an empty mask, Space
        /// leaves the text unchanged and the digit keys change nothing.
        /// </summary>
        private char[] ValidChars { get; set; } = new char[0];
                       
        /// <summary>
        /// Each mask change replaces ValidChars as a whole, e.g. a mask of " 0a1 " becomes the
        /// characters 0, A and 1.
        /// </summary>
        private static void OnInputMaskChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();   
        }
        #region Override
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With Alt alone or Control alone, all filtering is skipped and the caret is not
            // moved.
            if (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control)    //Cho phép nhấn tổ hợp Alt,Ctrl vào ô text này
            {
                base.OnPreviewKeyDown(e);
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.None)    //Trường hợp không nhấn phím bổ trợ
                {
                    switch (e.Key)
                    {
                        case Key.Tab: break;
                        case Key.Return: break;
                        case Key.Escape: break;
                        // Space is always consumed; a read-only box returns before the text
                        // changes, but the key stays marked handled.
                        case Key.Space:
                            e.Handled = true;
                            if (this.IsReadOnly) return;
                            this.Text = GetNextChar(Text);
                            break;
                        case Key.D0:
                        case Key.NumPad0:
                            e.Handled = true;
                            if (this.IsReadOnly) return;
                            // A digit is accepted only when the mask lists it, and it replaces the
                            // whole text rather than being inserted.
                            if (ValidChars.Contains('0'))
                                this.Text = '0'.ToString();
                            break;
                        case Key.D1:
                        case Key.NumPad1:
                            e.Handled = true;
                            if (this.IsReadOnly) return;
                            if (ValidChars.Contains('1'))
                                this.Text = '1'.ToString();
                            break;
                        case Key.D2:
                        case Key.NumPad2:
                            e.Handled = true;
                            if (this.IsReadOnly) return;
                            if (ValidChars.Contains('2'))
                                this.Text = '2'.ToString();
                            break;
                        case Key.D3:
                        case Key.NumPad3:
                            e.Handled = true;
                            if (this.IsReadOnly) return;
                            if (ValidChars.Contains('3'))
                                this.Text = '3'.ToString();
                            break;
                        case Key.Left: break;
                        case Key.Up: break;
                        case Key.Right: break;
                        case Key.Down: break;
                        // Every other unmodified key, including letters, Back and Delete, is
                        // marked handled so it never edits the box.
                        default: e.Handled = true; break;
                    }
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift)  // Trường hợp tổ hợp phím được nhấn là SHIFT
                {
                    switch (e.Key)
                    {
                        case Key.Escape: break;
                        case Key.Tab: break;
                        case Key.Return: break;
                        case Key.Left: break;
                        case Key.Up: break;
                        case Key.Right: break;
                        case Key.Down: break;
                        default: e.Handled = true; break;
                    }
                }
                else e.Handled = true;
                // After each filtered key the caret moves to the end of the trimmed text with
                // nothing selected.
                this.SelectionStart = Text.Trim().Length;
                this.SelectionLength = 0;
                base.OnPreviewKeyDown(e);
            }
        }
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            //Tại sao không xử lý ở đây . Đơn giản event này không bắt được phím dấu cách
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Returns the mask character after the current first character and wraps from last to
        /// first; e.g. with ValidChars 0, 1, 2, text "2" gives "0" and "1" gives "2". Blank text
        /// starts at the first mask character, and a character not in the mask is returned
        /// unchanged.
        /// </summary>
        private String GetNextChar(String currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
            else
            {
                Char cChar = currentChar.Trim().ToUpper().ToCharArray()[0];    //Kí tự hiện có trong textbox. Biến thành kí tự viết in hoa

                for (int i = 0; i < ValidChars.Length; i++)
                {
                    if (ValidChars[i] == cChar)
                    {
                        if (i == (ValidChars.Length - 1)) return ValidChars[0].ToString();
                        else return ValidChars[i + 1].ToString();
                    }
                }
                return currentChar;
            }
        }
        #endregion

    }
}
