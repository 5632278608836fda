using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Gltchd44
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref global::DalnoLio.StartupBase.SysObj);
            // The first command-line argument is the menu id; without one, "04.07.20" is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.07.20";
            new StartUp().Run();
            // Shuts down after the run unless hosted in a process named ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}
