/*
 * Connects to the remote system object, reads the base currency option into Ma_nt0, takes the menu
 * id from the first command-line argument and runs StartUp, whose forms do the work; shutdown
 * follows only when the process is not named ZalnoVel.
 */
using System;
using System.Linq;
using COSXLSX.COTESTDM.Properties;
using System.Windows;
using System.Diagnostics;
using JalroTra;
using SysLib;
using System.Windows.Threading;

namespace COSXLSX.COTESTDM
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string Ma_nt0 = "VND";
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj is filled by reference, and StartUp and its forms call through it, so a null
            // result ends startup here.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Shutdown is skipped when the process is named ZalnoVel, so only a standalone
                // run ends the application here.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Current.Shutdown();
                return;
            }
            Ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();

            // With no arguments the menu id is "12.10.04".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.10.04";

            new StartUp().Run();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Current.Shutdown();
        }
    }
}
