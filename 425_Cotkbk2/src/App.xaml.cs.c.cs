/*
 * Startup handler that connects the shared system object, sets the menu id and then runs the
 * report startup.
 */
using System;
using System.Linq;
using System.Windows;

namespace Cotkbk2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            //Khai Báo
            StartUp startUp = new StartUp();
            // Uses the first command-line argument, or "09.20.01" when none is given.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.20.01";

            // Run
            startUp.Run();
        }
    }
}
