/*
 * Connects the shared system object, takes the menu id from the first argument or a default, runs
 * StartUp, then shuts down unless the process is named ZalnoVel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Smbtr
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.06";
            new StartUp().Run();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
