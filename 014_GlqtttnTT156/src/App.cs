/*
 * Starts a WPF application, sets up the remoting client in StartupBase.SysObj, takes a menu id
 * from the first command-line argument or a default, and runs StartUp. The application then shuts
 * down unless it is running inside the ZalnoVel process.
 */
using System;
using System.Linq;
using SysLib;
using JalroTra;
using System.Windows;
using System.Diagnostics;

namespace GlqtttnTT156
{
    public class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is read, and any extra arguments are ignored.
            StartupBase.Menu_Id = (e.Args.Count()>0) ? ((e.Args[0].ToString())):"35.03.19";
            StartUp oStartUp = new StartUp();
            oStartUp.Run();

            // Inside the ZalnoVel host the application stays open; launched on its own, it shuts
            // down once StartUp.Run returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown();
        }

        #region XAML
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            Startup += new StartupEventHandler(Application_Startup);
        }
        [STAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            App app = new App();
            // This must come before Run so that Application_Startup is attached before the Startup
            // event fires.
            app.InitializeComponent();
            app.Run();
        }
        #endregion XAML
    }
}
