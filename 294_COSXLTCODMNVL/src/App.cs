/*
 * Connects to the remote server object, picks a menu id and runs StartUp, quitting early when no
 * connection is made.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;
using System.Data.SqlClient;
using System.Diagnostics;

namespace COSXLT.CODMNVL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Shutdown does not end this handler, so the return keeps the rest of startup from
                // running with a null SysObj.
                Shutdown();
                return;
            }
            // The first command-line argument, if any, becomes the menu id; otherwise the built-in
            // default is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "11.03.01";
            StartUp Run = new StartUp();
            Run.Run();
            // Shut down only when not running inside a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
