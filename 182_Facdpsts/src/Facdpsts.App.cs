#pragma warning disable 1591

using System.Linq;

namespace Facdpsts {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// Application_Startup
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {

            //dinh nghia remote object
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            //lay service menu config
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0
                ? e.Args[0].ToString()
                : "20.07.04";

            //run
            StartUp startUp = new StartUp();
            // The remote object and menu id are both assigned above before the run starts. The
            // first command-line argument, when given, replaces the default menu id.
            startUp.Run();
        }
    }
}

#pragma warning restore 1591
