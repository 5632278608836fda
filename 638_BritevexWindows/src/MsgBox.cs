/*
 * Shows a new MessageBoxEx modally and always returns zero.
 */
using JalroTra;

namespace Britevex.Windows
{
    public sealed class MsgBox
    {
        public static int Show()
        {
            var msgbox = new MessageBoxEx();
            msgbox.ShowDialog();
            return 0;
        }
    }
}
