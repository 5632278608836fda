/*
 * Connects the shared remote system object, stores the menu id taken from the first command-line
 * argument or a fixed default, then runs the StartUp routine.
 */
using System;
using System.Linq;
using System.Windows;

namespace COTDNHTD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp program2 = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.99.02";
            program2.Run();
        }
    }
}
