using System.Linq;

namespace Glthuetk1TT119TT
{
    public partial class App : System.Windows.Application
    {
        void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // With no arguments, the default menu code is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.12";
            new StartUp().Run();
            // Shut down only when standalone; inside the shared ZalnoVel host, the process keeps
            // running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown();
        }
    }
}
