/*
 * Starts the program: sets up the remote client object, takes the menu id from the first
 * command-line argument or uses "35.01.17", then runs StartUp.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Glthuetk2TT119
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.17";
            new StartUp().Run();
            // The application shuts down here unless the process is named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown();
        }
    }
}
