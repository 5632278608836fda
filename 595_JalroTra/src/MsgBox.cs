/*
 * Static helpers that show a modal MsgDialog and return the button the user chose. Each shorter
 * overload fills in one more default (OK button, Asterisk icon, Cancel as the default button) and
 * calls the next. The lang argument is passed only to SetMessageButton.
 */
using System.Windows;
using JalroTra.ControlLib;

namespace JalroTra
{
    public sealed class MsgBox
    {
        public static MessageBoxResult Show(string lang, string msg, string title)
        {
            return Show(lang, msg, title, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string lang, string msg, string title, MessageBoxButton btn)
        {
            return Show(lang, msg, title, btn, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult Show(string lang, string msg, string title, MessageBoxButton btn, MessageBoxImage img)
        {
            return Show(lang, msg, title, btn, img, MessageBoxResult.Cancel);
        }

        public static MessageBoxResult Show(string lang, string msg, string title, MessageBoxButton btn, MessageBoxImage img, MessageBoxResult defbutton)
        {
            var dialog = new MsgDialog(msg, title);
            dialog.txt.Text = msg;
            dialog.SetMessageIcon(img);
            dialog.SetMessageButton(btn, lang);
            dialog.SetMessageDefaultButton(defbutton);
            // ShowDialog blocks until the dialog closes, so ButtonResult is read only after the
            // user has answered.
            dialog.ShowDialog();
            return dialog.ButtonResult;
        }

    }
}
