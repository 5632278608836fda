/*
 * Starts the program by connecting the remote system object and choosing a menu id, then runs the
 * report startup and shuts the application down once it returns.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COdynamicTH1_TG
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument, when given, replaces the fixed default menu id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.89.06";

            StartUp openForm = new StartUp();
            openForm.Run();

            this.Shutdown();
        }
    }
}
