/*
 * Starts the program: it connects the remote system object, takes the menu id from the first
 * command-line argument, runs StartUp, and then shuts down unless the process has the host process
 * name.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;

namespace COSXLT.CODMTL
{
    public partial class App : System.Windows.Application
    {
        #region Public Events

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Without a connection, the user is told to log in again and the application stops
            // before StartUp runs.
            if (StartupBase.SysObj == null) { System.Windows.MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information); Shutdown(); return; }
            // Falls back to the fixed menu id when no argument is given.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "11.03.03";

            new StartUp().Run();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        #endregion
    }
}
