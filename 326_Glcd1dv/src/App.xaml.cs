/*
 * Starts the application: it connects the shared system object through remoting, takes the menu id
 * from the first command-line argument, and runs StartUp.
 */
using System.Windows;
using System.Linq;
using JalroTra;

namespace Glcd1dv
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no command-line arguments, the menu id falls back to the fixed default
            // "02.13.65".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.65";
            new StartUp().Run();
        }
    }
}
