/*
 * On startup, connects the shared system object through remoting, takes the menu id from the first
 * argument or a default, then runs StartUp.
 */
using System.Windows;
using System.Linq;
using SysLib;

namespace COLSXTH2
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.04.08";
            new StartUp().Run();
        }
    }
}
