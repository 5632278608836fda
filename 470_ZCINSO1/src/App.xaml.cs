/*
 * Startup handler that connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, runs the StartUp application to completion, then shuts
 * down.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace ZCINSO1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.30";
            StartUp mainApp = new StartUp();
            mainApp.Run();
            this.Shutdown();
        }
    }
}
