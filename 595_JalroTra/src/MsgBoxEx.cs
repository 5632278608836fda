using System.Windows;

namespace JalroTra
{
    /// <summary>
    /// The message box of a library: like ExMessageBox, but numbered messages are read from the
    /// message file of the module it was made for (negative ids from MessageLib), the text passed
    /// in being used when the file has no row for the id. The v3 twin of DalnoLio.MsgBoxEx.
    /// </summary>
    public class MsgBoxEx
    {
        private readonly string moduleName;

        public MsgBoxEx(string moduleName)
        {
            this.moduleName = moduleName;
        }

        public MessageBoxResult Show(int id, string text)
        {
            return Show(id, text, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, buttons, icon, MessageBoxResult.None);
        }

        public MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            string file = id < 0 ? "MessageLib" : string.IsNullOrEmpty(moduleName) ? StartupBase.Namespace : moduleName;
            return ExMessageBox.Show(ExMessageBox.GetMessage(file, id, StartupBase.M_LAN, text), Sys.Var.M_FAST_VER, buttons, icon, defaultButton);
        }

        public MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return ExMessageBox.Show(text, Sys.Var.M_FAST_VER, buttons, icon, MessageBoxResult.None);
        }
    }
}
