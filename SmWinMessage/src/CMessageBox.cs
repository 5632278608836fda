using System.Windows.Forms;

namespace SmWinMessage
{
    /// <summary>
    /// The message box the WPF windows fall back on. lan is the program's language code ("V" or
    /// "E"); the buttons are those of the system, so it does not change them.
    /// </summary>
    public static class CMessageBox
    {
        public static DialogResult Show(string lan, string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string lan, string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string lan, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(text, caption, buttons);
        }

        public static DialogResult Show(string lan, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string lan, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
