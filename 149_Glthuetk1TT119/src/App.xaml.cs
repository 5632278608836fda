using System;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Diagnostics;

namespace Glthuetk1TT119
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument is the menu id, with "35.01.13" used when none is
            // given.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.13";
            new StartUp().Run();
            // Shuts down only when not running inside a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
