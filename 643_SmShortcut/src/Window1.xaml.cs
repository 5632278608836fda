/*
 * Creates a desktop shortcut to either a web address or a local executable, then closes the
 * dialog. On load it caches the address from the shared startup object and the application folder,
 * and both click handlers read these. Without an address the web button is disabled. Registration
 * data names the web shortcut, and version data names the app shortcut. Errors inside each try
 * block are shown in a message box instead of being thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Data;
using System.IO;
using JalroTra;
namespace SmShortcut
{
    public partial class Window1 : System.Windows.Window
    {
        string currPath = string.Empty;

        public Window1()
        {
            InitializeComponent();

            LorlaNor.SysFunc.LoadIcon(this);
        }
        Uri uri;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            uri = StartupBase.SysObj.uri;
            // BaseDirectory normally ends in a path separator, so the handlers append file names
            // to it directly.
            currPath = AppDomain.CurrentDomain.BaseDirectory;

            // Disabling the button keeps the web click handler from running with a null address,
            // which it dereferences.
            if (uri==null)
            {
                btnWeb.IsEnabled=false;
            }
        }

        private void btnWeb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sShortcutPath = "";

                // A null GetRegInfo short-circuits to the Fast Book name. Otherwise the trimmed
                // content of row index 18 picks the name, and a table with fewer rows throws into
                // the catch below.
                if (StartupBase.SysObj.GetRegInfo() == null || StartupBase.SysObj.GetRegInfo().Rows[18]["content"].ToString().Trim().Equals("FK"))
                    sShortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\Fast Book 11 Web.lnk";
                else
                    sShortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\Fast Accounting 11 Web.lnk";

                // Deleting any earlier file first means the new shortcut starts fresh instead of
                // reopening the old one with its settings.
                if (File.Exists(sShortcutPath))
                {
                    File.Delete(sShortcutPath);
                }
                IWshRuntimeLibrary.WshShellClass wsc = new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.IWshShortcut myShortcut = (IWshRuntimeLibrary.IWshShortcut)wsc.CreateShortcut(sShortcutPath);
                myShortcut.TargetPath = uri.AbsoluteUri;
                myShortcut.Description = "";
                // The icon is set only when Fast.ico exists in the application folder; otherwise
                // the shortcut keeps its default icon.
                if (File.Exists(currPath + "Fast.ico"))
                {
                    myShortcut.IconLocation = currPath + "Fast.ico";
                }
                myShortcut.Save();
                MessageBox.Show("Shortcut đã được tạo ở Desktop!", "Shortcut", MessageBoxButton.OK, MessageBoxImage.Information);                
            }
            catch (Exception ex)
            {
                // ex.ToString includes the stack trace.
                MessageBox.Show("Shortcut web: " + ex.ToString());
            }
            this.Close();
        }

        /// <summary>
        /// Creates a desktop shortcut to CalbeVan.exe in the app folder; if that file is absent
        /// nothing is created and no message is shown, but the dialog still closes.
        /// </summary>
        private void btnApp_Click(object sender, RoutedEventArgs e)
        {
                if (File.Exists(currPath + "CalbeVan.exe"))
                {
                    try
                    {
                        string sShortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        DataTable dt = StartupBase.SysObj.VersionInfo;
                        string lnkName = "Fast Accounting 11";
                        // The name keeps its default unless VersionInfo has a row and a product
                        // column; for example, a product value of X yields Desktop\X.lnk.
                        if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("product"))
                        {
                            if (dt.Columns.Contains("product"))
                                lnkName = dt.Rows[0]["product"].ToString();
                        }
                        sShortcutPath = sShortcutPath + string.Format(@"\{0}.lnk", lnkName);
                        if (File.Exists(sShortcutPath))
                        {
                            File.Delete(sShortcutPath);
                        }
                        IWshRuntimeLibrary.WshShellClass wsc = new IWshRuntimeLibrary.WshShellClass();
                        IWshRuntimeLibrary.IWshShortcut myShortcut = (IWshRuntimeLibrary.IWshShortcut)wsc.CreateShortcut(sShortcutPath);
                        myShortcut.TargetPath = currPath + "CalbeVan.exe";
                        myShortcut.Description = "";
                        myShortcut.IconLocation = currPath + "Fast.ico";
                        // The executable starts with the application folder as its current
                        // directory.
                        myShortcut.WorkingDirectory = currPath;
                        myShortcut.Save();
                        MessageBox.Show("Shortcut đã được tạo ở Desktop!", "Shortcut", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Shortcut app: " + ex.ToString());
                    }
                }
            // Close runs after success and after a reported error alike.
            this.Close();
        }

    }
}
