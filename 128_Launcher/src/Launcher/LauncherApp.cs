using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;

namespace Launcher
{
    public partial class LauncherApp : System.Windows.Application
    {
        private System.Data.DataTable startupData = new System.Data.DataTable();

        public string dataFileName = "TimeStamp";

        public LauncherApp()
        {
        }

        public static string GetSettingValue(string key)
        {
            string value = "";
            Launcher.LauncherApp.settingsTable.DefaultView.Sort = "AppID";
            System.Data.DataRowView[] rows = Launcher.LauncherApp.settingsTable.DefaultView.FindRows(key);
            if (rows.Length > 0)
            {
                value = rows[0]["Path"].ToString();
            }
            return value;
        }

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                Launcher.LauncherApp.baseDirectory = Launcher.LauncherApp.baseDirectory.Substring(0, Launcher.LauncherApp.baseDirectory.LastIndexOf("SmCommunicatorCrm16") + 1);
                this.LoadSettings();
                Launcher.LauncherApp.ActivationState = Launcher.LauncherApp.GetSettingValue("SMOtherConfig") == "BoxFlag" ? "BoxFlag" : "_CrmConnectionString";
                if (System.Linq.Enumerable.Count<string>(e.Args) == 0)
                {
                    Launcher.LauncherApp.ReadXmlFile(this.startupData, "CalbeVanData.xml");
                }
                else
                {
                    Launcher.LauncherApp.ReadXmlFile(this.startupData, e.Args[0].ToString());
                }
                if (this.startupData.Rows.Count > 0)
                {
                    string[] processNames = new string[]
                    {
                        "FindMarketCommunicator",
                        "AccordUsageService.Host",
                        "SkyClient"
                    };
                    this.KillProcesses(processNames);
                    System.Threading.Thread.Sleep(2000);
                    this.WriteFiles();
                    Launcher.SplashWindow splashWindow = new Launcher.SplashWindow();
                    System.Nullable<bool> dialogResult = splashWindow.ShowDialog();
                    System.Diagnostics.Process process = System.Diagnostics.Process.Start("SmCommunicatorCrm16.exe");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            System.Windows.Application.Current.Shutdown();
        }

        private void WriteFiles()
        {
            int index = 0;
            while (index < this.startupData.Rows.Count)
            {
                System.Data.DataRow row = this.startupData.Rows[index];
                try
                {
                    string filePath = string.Join("\\", row["LocalPath"], row["FileName"]);
                    System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(row["LocalPath"].ToString());
                    Launcher.LauncherApp.EnsureDirectory(directory);
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                    }
                    System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    byte[] data = (byte[])row["Data"];
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
                }
                index++;
            }
        }

        private void KillProcesses(string[] processNames)
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                System.Diagnostics.Process process = processes[i];
                string[] names = processNames;
                for (int j = 0; j < names.Length; j++)
                {
                    string name = names[j];
                    if (process.ProcessName.Contains(name))
                    {
                        process.Kill();
                    }
                }
            }
        }

        private static void EnsureDirectory(System.IO.DirectoryInfo directory)
        {
            if (directory.Parent != null)
            {
                Launcher.LauncherApp.EnsureDirectory(directory.Parent);
            }
            if (!directory.Exists)
            {
                directory.Create();
            }
        }

        private void LoadSettings()
        {
            if (!System.IO.File.Exists(string.Concat(Launcher.LauncherApp.baseDirectory, this.dataFileName)))
            {
                Launcher.LauncherApp.settingsTable.TableName = "SMOtherConfig";
                System.Data.DataColumn keyColumn = Launcher.LauncherApp.settingsTable.Columns.Add("AppID");
                System.Data.DataColumn valueColumn = Launcher.LauncherApp.settingsTable.Columns.Add("Path");
            }
            else
            {
                System.Data.XmlReadMode readMode = Launcher.LauncherApp.ReadXmlFile(Launcher.LauncherApp.settingsTable, string.Concat(Launcher.LauncherApp.baseDirectory, this.dataFileName));
            }
            Launcher.LauncherApp.settingsTable.DefaultView.Sort = "AppID";
        }

        private static System.Data.XmlReadMode ReadXmlFile(System.Data.DataTable table, string path)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
            {
                return table.ReadXml(reader);
            }
        }

        public static string baseDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;

        public static System.Data.DataTable settingsTable = new System.Data.DataTable();

        public static string ActivationState = "_CrmConnectionString";
    }
}
