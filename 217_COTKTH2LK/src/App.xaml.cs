/*
 * Connects the remoting client object, takes the menu id from the first command-line argument (or
 * a built-in default), runs the start-up sequence, then shuts the application down.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace COTKTH2_LK
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.20.06";
            StartUp startUp = new StartUp();
            startUp.Run();
            Shutdown();
        }
    }
}
