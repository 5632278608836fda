/*
 * At startup, connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or a fixed default, and then runs the browse screen.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;
namespace FABPTS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp _start = new StartUp();
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "20.09.15";
            _start.Run();
        }
    }
}
