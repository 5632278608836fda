/*
 * Starts the program: connects the shared remoting object, sets the menu id from the first
 * argument or a fixed default, runs StartUp, then ends the process.
 */
using System;
using System.Linq;
using System.Windows;

namespace POBKDNRuiRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp startup = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.43.01";
            startup.Run();
            Environment.Exit(0);
        }
    }
}
