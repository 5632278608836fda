using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Gltk0
{
    public class CustomTextBox : TextBox
    {
        #region Constructor

        public CustomTextBox()
        {
            this.SetBinding(ValueProperty, new Binding
                                               {
                                                   Source = this,
                                                   Path = new PropertyPath("Text"),
                                                   UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                                   Mode = BindingMode.TwoWay
                                               });
        }

        #endregion


        #region Helpers

        char[] ValidChars { get; set; } = new char[0];

        #endregion

        #region Events

        #region Binding Events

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

        public static readonly DependencyProperty InputMaskProperty =
            DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

        static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        #endregion

        #region KeyDown Event

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        {
                            break;
                        }
                    case Key.Return:
                        {
                            break;
                        }
                    case Key.Escape:
                        {
                            break;
                        }

                    case Key.Space:
                        {
                            e.Handled = true;

                            if (IsReadOnly) return;

                            if (Text.Trim() == "1")
                                Text = "0";
                            else
                                Text = "1";
                            break;
                        }
                    case Key.D0:
                    case Key.NumPad0:
                        {
                            e.Handled = true;

                            if (IsReadOnly) return;

                            if (ValidChars.Contains('0'))
                            {
                                Text = "0";
                            }
                            break;
                        }
                    case Key.D1:
                    case Key.NumPad1:
                        {
                            e.Handled = true;

                            if (IsReadOnly) return;

                            if (ValidChars.Contains('1'))
                            {
                                Text = "1";
                            }
                            break;
                        }
                    case Key.D2:
                    case Key.NumPad2:
                        {
                            e.Handled = true;

                            if (IsReadOnly) return;

                            if (ValidChars.Contains('2'))
                            {
                                Text = "2";
                            }
                            break;
                        }
                    case Key.D3:
                    case Key.NumPad3:
                        {
                            e.Handled = true;

                            if (IsReadOnly) return;

                            if (ValidChars.Contains('3'))
                            {
                                Text = "3";
                            }
                            break;
                        }
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        {

                            break;
                        }
                    default:
                        {
                            e.Handled = true;
                            break;
                        }
                }

            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        {
                            break;
                        }
                    case Key.Return:
                        {
                            break;
                        }
                    case Key.Escape:
                        {
                            break;
                        }
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        {

                            break;
                        }
                    default:
                        {
                            e.Handled = true;
                            break;
                        }
                }

            }
            else
            {
                e.Handled = true;
            }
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

        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
                return ValidChars[0].ToString();
            char c = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == c)
                {
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
                }
            }

            return currentChar;
        }

        #endregion

        #endregion

        #region Properties

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CustomTextBox), new PropertyMetadata());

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
    }
}
