/*
 * Starts the program by connecting the shared remote object, choosing the menu id, and then
 * running StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace SmPreExData {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) 
        { 
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first command-line argument, when one is given, replaces the default menu id.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.15";
            StartUp app = new StartUp();
            app.Run();
        }
    }
}
