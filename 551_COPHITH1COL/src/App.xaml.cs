/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default when there is none, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace COPHITH1_COL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.30.03";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
