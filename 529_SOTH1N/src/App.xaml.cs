/*
 * Runs at application startup: it sets multi-domain loader optimization and connects the shared
 * remoting object into StartupBase.SysObj. It then takes the menu id from the first command-line
 * argument, or a fixed default, and runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SOTH1N;
using JalroTra;
using SysLib;

namespace SOTH1N
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;

            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.21";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
