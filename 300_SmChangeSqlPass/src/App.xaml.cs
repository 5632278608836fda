/*
 * Sets up the shared remote system object, takes the menu id from the first command-line argument
 * or a default, runs the startup flow, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;

namespace SmChangeSqlPass
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var x = new StartUp();
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "01.30.04";
            x.Run();
            this.Shutdown();
        }

    }
}
