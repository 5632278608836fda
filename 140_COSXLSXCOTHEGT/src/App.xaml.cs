/*
 * Starts the program: sets the loader option, connects StartupBase.SysObj through remoting, takes
 * the menu id from the first command-line argument (or a fixed default), then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.COTHEGT
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.04.13";
            StartUp f = new StartUp();
            // load app
            f.Run();
        }
    }
}
