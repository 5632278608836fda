/*
 * Starts the app: sets up the shared remote system object, takes Menu_Id from the first
 * command-line argument or "08.04.10", runs StartUp, then shuts down.
 */
using System;
using System.Linq;
using System.Windows;

namespace INSO1_2dvt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.10";

            var startup = new StartUp();
            startup.Run();
            Shutdown();
        }
    }
}
