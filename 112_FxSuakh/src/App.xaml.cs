/*
 * Starts the program by connecting the shared system object through remoting, caching the M_MA_NT0
 * option, picking the menu id and running StartUp, then shuts down unless it is hosted in
 * ZalnoVel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalroTra;

namespace FxSuakh
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string Ma_nt0 = "VND";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");

            // The first command-line argument, when given, replaces the default menu id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.01.09";
            (new StartUp()).Run();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Current.Shutdown();
        }
    }
}
