/*
 * Starts the program: it tries to set up the shared remote object, takes the menu id from the
 * first command-line argument or a fixed default, runs StartUp, and then shuts down unless the
 * process has a particular name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DalnoLio;

namespace Gltcd200
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Any failure while setting up the remote object is swallowed, so startup goes on with
            // whatever StartupBase.SysObj holds.
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            }
            catch (Exception)
            {
            }

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.06";
            new StartUp().Run();

            // Only a process named ZalnoVel keeps running after Run returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
