using System.Windows;

namespace DalnoLio
{
    /// <summary>
    /// The message box of a library: like ExMessageBox, but numbered messages are read from the
    /// message file of the module it was made for (Lang\Message\{moduleName}.xml; negative ids
    /// from MessageLib.xml), the text passed in being used when the file has no row for the id.
    /// </summary>
    public class MsgBoxEx
    {
        public enum MsgType { Error }
        public enum TypeMsg { Warning_Ok, Error_Ok }

        private readonly string moduleName;

        public MsgBoxEx(string moduleName)
        {
            this.moduleName = moduleName;
        }

        public MessageBoxResult Show(int id, string text)
        {
            return Show(id, text, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, buttons, icon, MessageBoxResult.None);
        }

        public MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            string file = id < 0 ? "MessageLib" : string.IsNullOrEmpty(moduleName) ? StartupBase.Namespace : moduleName;
            return ExMessageBox.Display(ExMessageBox.GetMessage(file, id, StartupBase.M_LAN, text), Sys.Var.M_FAST_VER, buttons, icon, defaultButton);
        }

        public MessageBoxResult Show(MsgType type, string text)
        {
            return ExMessageBox.Show(text, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public MessageBoxResult Show(TypeMsg type, string text)
        {
            return ExMessageBox.Show(text, MessageBoxButton.OK, type == TypeMsg.Warning_Ok ? MessageBoxImage.Warning : MessageBoxImage.Error);
        }
    }
}
