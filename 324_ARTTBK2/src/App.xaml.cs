/*
 * Starts the program: connects the shared remote system object, takes the menu id from the first
 * command-line argument or a built-in default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace ARTTBK2 {
    
    
    public partial class App : System.Windows.Application {
        
        private void Application_Startup(object sender, StartupEventArgs e) {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.04.70";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
