/*
 * Initialises the remote client object into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace GLTHUEBK6NQ43
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.14";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
