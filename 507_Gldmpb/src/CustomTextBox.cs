using System.Windows.Controls;
using System.Windows.Input;

namespace Gldmpb
{
    /// <summary>
    /// The one-character yes/no box of GldmpbF3 (pb_vv_yn: 1 - Có, 0 - Không), as the family's
    /// one-character boxes: the keys 0 and 1 put that digit, Space toggles between "1" and "0",
    /// the navigation keys pass, every other key is swallowed and the caret stays at the end.
    /// </summary>
    public class CustomTextBox : TextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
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
                    case Key.Space:
                        e.Handled = true;
                        if (!IsReadOnly && Keyboard.Modifiers == ModifierKeys.None)
                            Text = Text.Trim() == "1" ? "0" : "1";
                        break;
                    default:
                        e.Handled = true;
                        if (!IsReadOnly && Keyboard.Modifiers == ModifierKeys.None)
                        {
                            if (e.Key == Key.D0 || e.Key == Key.NumPad0) Text = "0";
                            else if (e.Key == Key.D1 || e.Key == Key.NumPad1) Text = "1";
                        }
                        break;
                }
            }
            else
                e.Handled = true;
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }
    }
}
