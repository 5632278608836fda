using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SmWinMessage;
using WinForms = System.Windows.Forms;

namespace DalnoLio
{
    /// <summary>
    /// The modules' message box. It shows the project's CMessageBox in the current language and
    /// gives keyboard focus back to where it was. Overloads with an id read the wording from the
    /// module's message file (Lang\Message\{Namespace}.xml, negative ids from MessageLib.xml);
    /// the text passed in is used when the file has no row for the id, and its bracketed values
    /// ("[A]") fill the numbered places ("[0]") of the stored wording.
    /// </summary>
    public class ExMessageBox
    {
        public static MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Display(text, Sys.Var.M_FAST_VER, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            return Display(text, Sys.Var.M_FAST_VER, buttons, icon, defaultButton);
        }

        public static MessageBoxResult Show(int id, string text)
        {
            return Show(id, text, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption)
        {
            return Show(id, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons)
        {
            return Show(id, text, caption, buttons, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, caption, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, null, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            return Show(id, text, null, buttons, icon, defaultButton);
        }

        public static MessageBoxResult Show(int id, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            if (string.IsNullOrEmpty(caption)) caption = Sys.Var.M_FAST_VER;
            string file = id < 0 ? "MessageLib" : StartupBase.Namespace;
            return Display(GetMessage(file, id, StartupBase.M_LAN, text), caption, buttons, icon, defaultButton);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text)
        {
            return Show(id, text, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption)
        {
            return Show(id, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons)
        {
            return Show(id, text, caption, buttons, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Show(id, text, caption, buttons, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(int id, SysLib.SysObject SysObj, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            return Show(id, text, caption, buttons, icon, defaultButton);
        }

        internal static MessageBoxResult Display(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultButton)
        {
            // An open lookup list would stay above the box; it is closed first and its text box
            // gets the focus back afterwards.
            AutoCompleteTextBox lookup = null;
            TextBoxAutoComplete last = TextBoxAutoComplete.LastFocusedTextBox;
            if (last != null && last.Parent is FrameworkElement)
            {
                AutoCompleteTextBox owner = ((FrameworkElement)last.Parent).Parent as AutoCompleteTextBox;
                if (owner != null && owner.IsShowGrid)
                {
                    owner.IsShowGrid = false;
                    lookup = owner;
                }
            }
            IInputElement focused = Keyboard.FocusedElement;
            // WPF and WinForms give the buttons and icons the same numbers.
            WinForms.DialogResult result = CMessageBox.Show(StartupBase.M_LAN, text, caption,
                (WinForms.MessageBoxButtons)buttons, (WinForms.MessageBoxIcon)icon, GetDefaultButton(defaultButton));
            if (focused != null) Keyboard.Focus(focused);
            if (lookup != null) last.Focus();
            return (MessageBoxResult)result;
        }

        private static WinForms.MessageBoxDefaultButton GetDefaultButton(MessageBoxResult defaultButton)
        {
            switch (defaultButton)
            {
                case MessageBoxResult.No: return WinForms.MessageBoxDefaultButton.Button2;
                case MessageBoxResult.Cancel: return WinForms.MessageBoxDefaultButton.Button3;
                default: return WinForms.MessageBoxDefaultButton.Button1;
            }
        }

        private static readonly Dictionary<string, DataTable> messageFiles = new Dictionary<string, DataTable>();

        /// <summary>
        /// The wording of the message in the language ("V" takes vcaption, others ecaption, both
        /// falling back to caption), with the text's bracketed values put in its numbered places.
        /// Without a stored row the text itself is shown.
        /// </summary>
        internal static string GetMessage(string file, int id, string lang, string text)
        {
            string result = text ?? "";
            DataTable table = string.IsNullOrEmpty(file) ? null : LoadMessages(file);
            DataRow row = table == null || !table.Columns.Contains("id") ? null :
                table.AsEnumerable().FirstOrDefault(r => string.Format("{0}", r["id"]).Trim() == id.ToString());
            if (row != null)
            {
                string caption = Column(row, "caption");
                string local = Column(row, lang == "V" ? "vcaption" : "ecaption");
                string stored = local != "" ? local : caption;
                if (stored != "")
                {
                    List<string> values = GetBracketValues(text);
                    for (int i = 0; i < values.Count; i++) stored = stored.Replace("[" + i + "]", values[i]);
                    result = stored;
                }
            }
            return result.Replace("\\n", Environment.NewLine);
        }

        internal static List<string> GetBracketValues(string text)
        {
            List<string> values = new List<string>();
            if (string.IsNullOrEmpty(text)) return values;
            int start = text.IndexOf('[');
            while (start >= 0)
            {
                int end = text.IndexOf(']', start + 1);
                if (end < 0) break;
                values.Add(text.Substring(start + 1, end - start - 1));
                start = text.IndexOf('[', end + 1);
            }
            return values;
        }

        private static string Column(DataRow row, string name)
        {
            return row.Table.Columns.Contains(name) ? string.Format("{0}", row[name]).Trim() : "";
        }

        private static DataTable LoadMessages(string file)
        {
            lock (messageFiles)
            {
                DataTable table;
                if (messageFiles.TryGetValue(file, out table)) return table;
                try
                {
                    string path = Path.Combine(Path.Combine(Path.Combine(Sys.Env.AppPath ?? "", "Lang"), "Message"), file + ".xml");
                    if (File.Exists(path))
                    {
                        DataSet ds = new DataSet();
                        ds.ReadXml(path);
                        if (ds.Tables.Count > 0) table = ds.Tables[0];
                    }
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
                messageFiles[file] = table;
                return table;
            }
        }
    }
}
