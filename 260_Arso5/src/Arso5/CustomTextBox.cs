using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Arso5
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control
    /// 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:Arso5"
    ///
    ///
    /// 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:Arso5;assembly=Arso5"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// 2) Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:CustomTextBox/>
    ///
    /// </summary>
    public class CustomTextBox : TextBox
    {
           
        /// <summary>
        /// A one-character text box whose allowed characters come from InputMask. Space cycles
        /// through those characters.
        /// </summary>
        public CustomTextBox()
        {
            TextAlignment = System.Windows.TextAlignment.Right;
        }

        char[] validChars;
        char[] ValidChars
        {
            set
            {
                validChars = value;
            }
            get
            {
                return validChars;
            }
        }
        /// <summary>
        /// Commas and surrounding spaces are removed and the rest is upper-cased, so "a, b,c"
        /// allows 'A', 'B' and 'C'. ValidChars is set only when InputMask changes, so a mask must
        /// be assigned before keys reach the handlers below.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        public string InputMask
        {
            set
            {
                SetValue(InputMaskProperty, value);
            }
            get
            {
                return (string)GetValue(InputMaskProperty);
            }
        }

        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").Replace(" ", "").ToUpper().ToCharArray();
        }

       
        /// <summary>
        /// Without modifiers, Tab, Enter, Esc and the arrow keys pass through. Space cycles the
        /// value. Digits 0 to 3 replace the whole text when the mask allows them. Every other key
        /// is swallowed. With Shift only the navigation keys pass, and any other modifier blocks
        /// every key.
        /// </summary>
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
                    case Key.Space:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        Text = GetNextChar(Text);
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('0'))
                            Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('1'))
                            Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('2'))
                            Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly) return;
                        if (ValidChars.Contains('3'))
                            Text = "3";
                        break;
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
            // The caret always goes to the end of the trimmed text, so typing never inserts
            // mid-value.
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first typed character is checked, and the check is case-sensitive against
            // the upper-cased mask, so lower-case letters are rejected.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            else
                base.OnPreviewTextInput(e);

        }






        /// <summary>
        /// Get next char in validChars
        /// </summary>
        /// <param name="currentChar"></param>
        /// <returns></returns>
        private string GetNextChar(string currentChar)
        {
            // An empty value starts at the first allowed character and the last one wraps around.
            // With mask "ABC": "" gives "A", "A" gives "B" and "C" gives "A". A first character
            // not in the mask returns the text unchanged.
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();
            else
            {
                char curChar = currentChar.Trim().ToUpper().ToCharArray()[0];
                for (int i = 0; i < ValidChars.Length; i++)
                {
                    if (ValidChars[i] == curChar)
                    {
                        if (i == ValidChars.Length - 1)
                           return ValidChars[0].ToString();
                        else
                            return ValidChars[i + 1].ToString();
                    }
                }
                return currentChar;
            }

        }

    }
}
