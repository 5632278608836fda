using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using FastLoader.AppSetting;
using FastLoader.ModelView;
using Microsoft.VisualBasic.Devices;

namespace FastLoader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Thư mục chương trình (có dấu "\" cuối), nơi có FastLoader.exe và ZalnoVel.exe.
        /// </summary>
        public static string AppPath
        {
            get
            {
                string path = Assembly.GetExecutingAssembly().Location;
                return path.Substring(0, path.LastIndexOf("\\") + 1);
            }
        }

        /// <summary>The port kept under "Port" in the settings (0 when none is saved).</summary>
        public static int PortNumber
        {
            get
            {
                int port = 0;
                int.TryParse(GetConnectInfo("Port"), out port);
                return port;
            }
        }

        public static string GetConnectInfo(string name)
        {
            return ConnectInfo.Get(name);
        }

        public static void SetConnectInfo(string name, string value)
        {
            ConnectInfo.Set(name, value);
        }

        /// <summary>
        /// The number of hosts this machine can keep waiting: one per 85,000,000 bytes of free
        /// memory (the window's low-memory mark), at most one per processor, at least one.
        /// </summary>
        public static string GetAutoPerformanceProcess()
        {
            ulong freeMem = new ComputerInfo().AvailablePhysicalMemory;
            ulong count = Math.Min((ulong)Environment.ProcessorCount, freeMem / 85000000);
            return Math.Max(1UL, count).ToString();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                FastLoaderWindow win = new FastLoaderWindow();
                Current.MainWindow = win;
                // The hosts send their messages to this window, so its handle is made before the
                // view model gets it.
                IntPtr handle = new WindowInteropHelper(win).EnsureHandle();
                win.grdFastLoader.DataContext = new ProcessViewModel(handle);
                win.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Shutdown();
            }
        }
    }
}
