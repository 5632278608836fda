/*
 * Starts the application by setting the loader optimization, initializing the shared remote system
 * object, and taking the menu id from the first command-line argument before running StartUp.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using System.Linq;

namespace Poth1_2
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            // With no command-line arguments, the fixed default menu id is used instead.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.02.21";
            StartUp oStartup = new StartUp();
            oStartup.Run();
        }
    }
}
