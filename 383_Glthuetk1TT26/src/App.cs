/*
 * Startup handler that connects the remoting client into StartupBase.SysObj, takes Menu_Id from
 * the first command-line argument (default 35.01.06), then runs StartUp.
 */
using System.Linq;
using System.Windows;

namespace Glthuetk1TT26
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count()>0?e.Args[0].ToString():"35.01.06";
            new StartUp().Run();
            // Outside the ZalnoVel host, the app exits after Run.
            if(!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown(0);
        }
    }
}
