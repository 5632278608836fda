/*
 * Connects the shared system object through remoting, caches the base currency option in Ma_nt0,
 * picks the menu id and runs the module synchronously before deciding whether to shut down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using SysLib;

namespace FaSots1
{
    public partial class App : Application
    {
        public static String Ma_nt0 = "VND";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            Ma_nt0 = (String)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");

            // The first command-line argument selects the menu entry; without one, a fixed default
            // id is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.03.34";
            new StartUp().Run();
            // Inside ZalnoVel the host keeps running; only a standalone run shuts down here.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Current.Shutdown();
        }
    }
}
