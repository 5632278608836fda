/*
 * On startup, connects the remote system object, takes the menu id from the first command-line
 * argument or the default "12.12.02", and runs StartUp.
 */
using System.Data.SqlClient;
using System.Windows;

namespace Cosxlsx.PBNVL {
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "12.12.02";
            new StartUp().Run();
        }
    }
}
