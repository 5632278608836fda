using System;
using System.Linq;
using System.Windows;

namespace  Arttpb
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first command-line argument, if given, selects the menu id; otherwise a fixed
            // default is used.
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.08.05";
            new StartUp().Run();

            // Run blocks until the form ends; the app shuts down unless it is hosted in ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                App.Current.Shutdown();
        }
    }

    
}
