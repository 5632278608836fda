using System.Windows.Controls;
using System.Windows.Input;

namespace Glthuetk2TT80
{
    /// <summary>
    /// The one-character box of the tax-return windows (as in the family's Glthuetk2 modules): a
    /// digit key replaces the text with that digit, Space toggles between "1" and "0", the
    /// navigation keys pass, every other key is swallowed and the caret stays at the end.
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
                            if (e.Key >= Key.D0 && e.Key <= Key.D9)
                                Text = ((int)(e.Key - Key.D0)).ToString();
                            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                                Text = ((int)(e.Key - Key.NumPad0)).ToString();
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
