/*
 * Connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace ZCCOTDBK3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.03"; 
            var startup = new StartUp();
            startup.Run();
        }
    }
}
