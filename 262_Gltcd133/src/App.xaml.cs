using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Gltcd133
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // A connection failure is ignored and startup continues.
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            }
            catch (Exception)
            {
            }

            // The first argument is the menu id, and it defaults to 02.14.24.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.14.24";
            new StartUp().Run();

            // The application shuts down unless it is hosted by ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
