/*
 * Initializes StartupBase.SysObj through the remoting client, takes the menu id from the first
 * command-line argument or a fixed default, then runs the StartUp module.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using JalroTra;

namespace Glgsctctgs
{
    public partial class App : System.Windows.Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is used; any others are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.07";

            (new Glgsctctgs.StartUp()).Run();

            // Exits after Run unless the host process is named ZalnoVel.
            if(!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown();
        }
    }
}
