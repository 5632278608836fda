using System;
using System.Linq;
using System.Windows;


namespace Glgsbkct
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be connected before StartUp reads it.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first argument is the menu id, with "02.05.10" as the default.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.10";
            StartUp cls = new StartUp();
            cls.Run();
            // A standalone process exits here, while the ZalnoVel host keeps running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown(0);
        }
    }
}
