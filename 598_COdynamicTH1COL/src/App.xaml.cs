/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default, runs StartUp, then shuts down.
 */
using System;
using JalroTra;
using SysLib;
using System.Windows;
using System.Linq;

namespace COdynamicTH1_COL
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.89.03";
            StartUp f = new StartUp();
            f.Run();
            this.Shutdown();
        }
    }
}
