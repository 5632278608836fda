using System;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using SysLib;

namespace Glthuetk2TT80
{    
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first argument is the menu id. Without arguments a fixed default id is used.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "35.03.05";
            new StartUp().Run();
            // When hosted in a process named ZalnoVel, the application is not shut down here.
            if (!"ZalnoVel".Equals(Process.GetCurrentProcess().ProcessName))
                Shutdown(0);
        }
    }
}
