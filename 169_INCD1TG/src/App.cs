/*
 * Startup handler initializes the remoting client, takes the menu id from the first command-line
 * argument or a fixed default, then runs StartUp.
 */
namespace INCD1TG
{
    using System.Windows;
    using JalroTra;
    using SysLib;
    using System.Linq;

    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set remoting .config
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Chuc nang chay
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.74";
            var _run = new StartUp();
            _run.Run();
        }
    }
}
