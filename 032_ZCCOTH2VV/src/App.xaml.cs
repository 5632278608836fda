/*
 * Connects the remoting client into the shared StartupBase.SysObj and takes the menu id from the
 * first command-line argument, or a fixed default when there is none. It then runs the StartUp
 * command.
 */
using System;
using System.Linq;
using System.Windows;

namespace ZCCOTH2VV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.70.02";

            StartUp app = new StartUp();
            app.Run();
        }
    }
}
