/*
 * Initializes the shared StartupBase.SysObj through RemotingClient, sets Menu_Id from the first
 * command-line argument or the default "02.01.10", runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace PeriodFilterDialogs
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.01.10";
            StartUp StartUp1 = new StartUp();
            StartUp1.Run();
            this.Shutdown();
        }

    }
}
