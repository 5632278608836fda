/*
 * Starts the program: connects the remoting client to the shared system object, takes the menu id
 * from the first command-line argument or a default, runs StartUp, then shuts down.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SysLib;

namespace GltcdT
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Remoting errors are swallowed so that startup goes on without the remote object.
            try {RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj); } catch {}
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.55";
            new StartUp().Run();
            // Shuts down after Run unless hosted by ZalnoVel.
            if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                Shutdown();
        }
    }
}
