/*
 * On startup, connects the shared system object through remoting, sets the menu id, runs the
 * report startup, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;
using System.Data.SqlClient;

namespace Glgsso3
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startup = new StartUp();
            // The first command-line argument, if present, replaces the default menu id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.13";
            startup.Run();
            Shutdown();
        }
    }
}
