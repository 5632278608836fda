using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalroTra
{
    /// <summary>
    /// A one-character option box (the GL report-line windows' "0 - Không, 1 - Có" fields). With an
    /// InputMask ("0,1", "12" ...) only the mask's characters are taken and Space steps through
    /// them; without one any single character is taken.
    /// </summary>
    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox),
            new UIPropertyMetadata("", OnInputMaskChanged));

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        private char[] validChars = new char[0];

        public CustomTextBox()
        {
            MaxLength = 1;
        }

        /// <summary>
        /// "1,2" becomes ['1','2']; the mask order is the order Space steps through.
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            string mask = e.NewValue == null ? "" : e.NewValue.ToString();
            ((CustomTextBox)sender).validChars = mask.Trim().Replace(",", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.None && validChars.Length > 0)
            {
                e.Handled = true;
                if (IsReadOnly) return;
                Text = GetNextChar(Text.Trim());
                SelectionStart = Text.Length;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A typed character replaces the one in the box; with a mask, one outside it is refused.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text) || (validChars.Length > 0 && !validChars.Contains(char.ToUpper(e.Text[0]))))
            {
                e.Handled = true;
                return;
            }
            if (MaxLength == 1) SelectAll();
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Wraps at the end: with mask "1,2", "" gives "1", "1" gives "2" and "2" gives "1".
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar == "") return validChars[0].ToString();
            char ch = char.ToUpper(currentChar[0]);
            int i = System.Array.IndexOf(validChars, ch);
            if (i < 0) return currentChar;
            return validChars[(i + 1) % validChars.Length].ToString();
        }
    }
}
