/*
 * On startup, connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or "12.20.61", then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.BKLSX
{

    public partial class App : Application
    {
        public App()
        {

        }
        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "12.20.61";

            StartUp sr = new StartUp();
            sr.Run();
        }
    }
}
