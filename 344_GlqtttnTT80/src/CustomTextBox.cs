using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GlqtttnTT80 {
    /// <summary>
    /// TextBox limited to the characters in InputMask. Text changes only through Space, which
    /// cycles through the mask, and the digit keys 0 to 3, which replace the whole text. All other
    /// unmodified keys are swallowed, except focus and arrow keys.
    /// </summary>
    public class CustomTextBox : TextBox {
        private char[] validChars = new char[0];

        private char[] ValidChars {
            get { return validChars; }
            set { validChars = value; }
        }

        /// <summary>
        /// Value is bound two-way to this control's own Text with PropertyChanged, so an outside
        /// binding on Value reads and writes the text on every keystroke.
        /// </summary>
        public CustomTextBox() {
            // Cần phải lắng nghe sự kiện thay đổi của TextBox mặc định
            // Để set giá trị cho Value
            SetBinding(ValueProperty, new Binding("Text") {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            });
        }

        // Dependency Property để kiểm soát mask của textbox
        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        /// <summary>
        /// Commas, surrounding spaces and case are stripped, so "0, 1, 2" yields the list 0,1,2.
        /// Mask order is the order Space cycles through.
        /// </summary>
        public string InputMask {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty, value); }
        }

        // Hàm cập nhật lại Mask cho TextBox
        static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",", "").Replace(" ", "").ToUpper().ToCharArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            if (Keyboard.Modifiers == ModifierKeys.None) {
                switch (e.Key) {
                    // Sử dụng phím tab, enter và esc để di chuyển focus
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                        break;
                    // Sử dụng phím Space để lựa chọn giá trị
                    case Key.Space:
                        // Handled is set before the read-only check, so the key never reaches the
                        // TextBox even when it is read-only.
                        e.Handled = true;
                        if (IsReadOnly) return;

                        Text = GetNextChar(Text);
                        break;
                    // Sử dụng 0/1/2/3 để lựa chọn giá trị
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly) return;

                        // A digit missing from the mask is still swallowed, and Text stays as it
                        // was.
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
                    // Phím mũi tên di chuyển sang trái phải, lên xuống sẽ không bị ngắt
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Handling the key here also stops its text input, so typed letters never
                    // arrive as text.
                    default:
                        e.Handled = true;
                        break;
                }
            } else if (Keyboard.Modifiers == ModifierKeys.Shift) {
                switch (e.Key) {
                    // Cho phép sử dụng shift + tab để focus lên control trước 
                    // shift + enter để đổi Value của control trước
                    // shift + arrow để sử dụng chức năng của arrow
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
            } else
                e.Handled = true; // không cho sử dụng bất kỳ chức năng nào khác

            // Sau khi xử lý xong, đảm bảo ký tự con trỏ luôn nằm sau cùng của Text
            SelectionStart = Text.Trim().Length;
            // This runs for blocked keys too, so the caret is reset after every key press.
            SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }


        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            // Only the first character of the composition is checked, and case matters. The mask
            // is upper-cased, so lower-case letters are rejected.
            if (!ValidChars.Contains(e.Text[0]))
                e.Handled = true;
            else
                base.OnPreviewTextInput(e);
        }

        // Hàm lựa chọn ký tự bằng phím Space
        private string GetNextChar(string currentChar) {
            // Blank text starts the cycle at the first mask character.
            if (currentChar.Trim() == "")
                return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;

            // Only the first character of the trimmed, upper-cased text is compared. With mask
            // "0123", "2" gives "3", and "3" wraps to "0".
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++) {
                if (ValidChars[i] == c) {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    return ValidChars[i + 1].ToString();
                }
            }

            // Text whose first character is not in the mask is returned unchanged, so Space has no
            // effect on it.
            return currentChar;
        }

        // Sử dụng Value để set Text của TextBox
        // Ứng dụng trong Binding với biến, hay sử dụng Text của TextBox trực tiếp
        public object Value {
            get { return (object)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox),
              new UIPropertyMetadata(null));
    }
}
