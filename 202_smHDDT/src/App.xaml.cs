/*
 * Starts the program: connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, then runs the browse screen.
 */
using System;
using System.Linq;
using System.Windows;

namespace smHDDT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp oStartUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.09";
            oStartUp.Run();
        }
    }
}
