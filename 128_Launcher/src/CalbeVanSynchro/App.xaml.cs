/*
 * Replaces files on disk from a table loaded from XML, then restarts the main program. At startup
 * it reads a local settings file next to the executable to choose the language flag. It then loads
 * a table of rows with "path", "file_name" and byte-array "file_contain" columns, from the first
 * command-line argument or else a fixed temp file. If the table has rows, it ends processes whose
 * names start with the listed prefixes, waits, writes every file, shows frmWait, and starts
 * CalbeVan.exe. AppPath and M_LAN are static so frmWait can read them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace CalbeVanSynchro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        DataTable dtFileList = new DataTable();
        /// <summary>
        /// Holds the full executable path until Application_Startup trims it to the folder with a
        /// trailing backslash, e.g. "C:\App\x.exe" becomes "C:\App\".
        /// </summary>
        public static string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        public string LocalSettingFile = "LocalSetting.xml";
        public static DataTable RegistryValue = new DataTable();
        /// <summary>
        /// Only "E" switches frmWait to English text; any other settings value falls back to "V".
        /// </summary>
        public static string M_LAN = "V";

      
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            try
            {


                // strip out the executable name
                AppPath = AppPath.Substring(0, AppPath.LastIndexOf("\\") + 1);
                // Settings must be loaded before GetRegistryValue is called; a missing "LAN" entry
                // returns "" and so gives "V".
                InitRegistryValue();
                if (GetRegistryValue("LAN") == "E") M_LAN = "E"; else M_LAN = "V";

                if (e.Args.Count() == 0)
                {
                    dtFileList.ReadXml(@"C:\Users\devuser\AppData\Local\Temp\1372_Syn.xml");
                }
                else
                {
                    dtFileList.ReadXml(e.Args[0].ToString());
                }
                
                if (dtFileList.Rows.Count > 0)
                {
                    // Matching is by prefix, so a process named "CalbeVanX" is ended too.
                    KillAllProcessWithName(new string[3] { "ZalnoVel", "FastLoader", "CalbeVan" });
                    // Gives the ended processes time to exit before their files are overwritten.
                    System.Threading.Thread.Sleep(2000);
                    WriteFile();
                    frmWait fm = new frmWait();
                    fm.ShowDialog();
                    // The relative path resolves against the current working directory, not
                    // AppPath.
                    System.Diagnostics.Process.Start(@".\CalbeVan.exe");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Reached after success, an empty table or a caught error, so the application never
            // stays open.
            Application.Current.Shutdown();
          
        }
        /// <summary>
        /// A row that fails to write shows its message, and the loop goes on with the next row.
        /// </summary>
        private void WriteFile()
        {
            for (int i = 0; i < dtFileList.Rows.Count; i++)
            {
                DataRow dr = dtFileList.Rows[i];
                try
                {
                    string path = string.Format("{0}\\{1}", dr["path"], dr["file_name"]);

                    DirectoryInfo dirInfo = new DirectoryInfo(dr["path"].ToString());

                    CreateDirectory(dirInfo);
                    if (System.IO.File.Exists(path))
                    {
                       // Clearing attributes such as read-only lets FileMode.Create overwrite an
                       // existing file.
                       File.SetAttributes(path, System.IO.FileAttributes.Normal);
                    }
                    FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);



                    Byte[] rowData = (Byte[])dr["file_contain"];
                    fileStream.Write(rowData, 0, rowData.Length);
                    fileStream.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }

        }
    
        private void KillAllProcessWithName(string[] names)
        {
            foreach (var process in System.Diagnostics.Process.GetProcesses())
            {
                foreach (var name in names)
                {
                    // The Id check keeps this process from ending itself if its own name matches a
                    // prefix.
                    if (process.ProcessName.StartsWith(name) && process.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                    {
                        process.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Recurses to the root first, so missing ancestors are created from the top down.
        /// </summary>
        private static void CreateDirectory(DirectoryInfo dirInfo)
        {
            if (dirInfo.Parent != null)
            {
                CreateDirectory(dirInfo.Parent);
            }
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
        }

        /// <summary>
        /// With no settings file, an empty name/value table is built, so every lookup returns "".
        /// </summary>
        private void InitRegistryValue()
        {
            if (!System.IO.File.Exists(AppPath + LocalSettingFile))
            {
                RegistryValue.TableName = "LocalSetting";
                RegistryValue.Columns.Add("name");
                RegistryValue.Columns.Add("value");
            }
            else
            {
                RegistryValue.ReadXml(AppPath + LocalSettingFile);
            }
            RegistryValue.DefaultView.Sort = "name";
        }
        /// <summary>
        /// FindRows needs the view sorted by "name", so the sort is set on each call. The first
        /// matching row wins, and no match returns "".
        /// </summary>
        public static string GetRegistryValue(string sName)
        {
            string sVal = "";
            RegistryValue.DefaultView.Sort = "name";
            DataRowView[] drV = RegistryValue.DefaultView.FindRows(sName);
            if (drV.Length > 0)
            {
                sVal = drV[0]["value"].ToString();
            }
            return sVal;
        }
    }
}
