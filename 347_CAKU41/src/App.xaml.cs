/*
 * Connects the shared system object, picks the menu id, runs the startup sequence, then may end
 * the application.
 */
using JalroTra;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SysLib;

namespace CAKU41
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is used; with none, the fixed default menu id
            // applies.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.06.25";
            new StartUp().Run();

            // Shut down unless running inside ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Current.Shutdown();
        }
    }
}
