/*
 * Connects the remote system object, sets the menu id, runs the startup flow synchronously, then
 * shuts the application down.
 */
using System.Windows;
using JalroTra;
using SysLib;

namespace Gltcb99T
{
    public partial class App 
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is used; without one the built-in default id
            // applies.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "02.14.41";
            new StartUp().Run();
            this.Shutdown();
        }
    }
}
