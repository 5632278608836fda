/*
 * Starts the program: it connects the shared system object, picks the menu id, runs StartUp's
 * dialog flow and then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace ARSO1NCC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Uses the first command-line argument if there is one, else the fixed default menu
            // id.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.02.80";

            StartUp oRun = new StartUp();
            oRun.Run();
            this.Shutdown();
        }
    }
}
