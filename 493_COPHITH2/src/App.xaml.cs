/*
 * Starts the application: sets up the shared system object, takes the menu id from the first
 * argument or a default, then runs the report startup.
 */
using System.Windows;
using JalroTra;
using System;
using System.Linq;
using System.Data.SqlClient;

namespace COPHITH2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);  
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.02.13";
            StartUp oStartUp = new StartUp();
            oStartUp.Run();
        }
    }

}
