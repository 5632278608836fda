/*
 * At startup the handler sets the loader optimization, fills StartupBase.SysObj through remoting,
 * takes the menu id from the first command-line argument (or a default), runs StartUp, and shuts
 * down after Run returns.
 */
using System;
using System.Linq;

namespace COSXLSX.COBCDMNVL
{
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// Application_Startup
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
            // Define load Assembly
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = System.LoaderOptimization.MultiDomain;

            // Init Client
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.20.59";
            StartUp su = new StartUp();
            su.Run();
            Shutdown();
        }
    }
}
