using System;
using System.Linq;
using System.Windows;

namespace Smctntxt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            // With no command-line argument, the menu id defaults to "08.08.09". Run returns only
            // after the browse dialog closes.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.08.09";

            StartUp start = new StartUp();
            start.Run();


            // Shut down unless hosted by a process named ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                Application.Current.Shutdown();
            }
        }
    }
}
