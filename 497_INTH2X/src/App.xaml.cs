/*
 * Starts the program: connects the remoting client into StartupBase.SysObj before StartUp.Run
 * reads options from it, and takes Menu_Id from the first argument, else "08.03.06".
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace INTH2X {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
           
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp StartUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.06");
            StartUp.Run();
        }
    }
}
