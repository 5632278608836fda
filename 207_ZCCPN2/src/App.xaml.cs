/*
 * Initializes the shared remote system object, takes the menu id from the first command-line
 * argument or a fixed default, then runs the report start-up flow.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace ZCCP_N2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "10.60.15";

            var startUp = new StartUp();
            startUp.Run();

            Shutdown();
        }
    }
}
