/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default, runs the startup sequence and then asks the application to shut down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using SysLib;

namespace INSO11
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.06.52";
            StartUp s = new StartUp();
            s.Run();
            Shutdown();
        }
    }
}
