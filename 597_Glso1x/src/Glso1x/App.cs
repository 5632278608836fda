/*
 * Starts the program: connects the remote client object into StartupBase.SysObj, sets the menu id,
 * then runs StartUp.
 */
using System.Windows;
using JalroTra;

namespace Glso1x {

    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {

        private void Application_Startup(object sender, StartupEventArgs e) {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startUp = new StartUp();
            // The first command-line argument wins; with no arguments the fixed default id is
            // used.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "02.04.74";
            startUp.Run();
        }
    }
}
