/*
 * Startup handler connects the shared system object through remoting, takes the menu id from the
 * first command-line argument, then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace FXBCNV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments a fixed default id is used, and any extra arguments are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.03.14";

            StartUp oStartup = new StartUp();
            oStartup.Run();
        }

    }
}
