/*
 * At startup, stores the connection from StartUp.GetConnection in StartupBase.M_cnn and sets up
 * the remote system object, showing a message and shutting down if that object is still null.
 * Otherwise it takes the menu id from the first command-line argument, runs StartUp with that
 * shared state in place, and then ends the application as described below.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using LordeVik;
using SmDefine;
using System.Data.SqlClient;
using System.Data.Common;
using LorlaNor;
using System.Windows.Threading;
using SmErrorLib;

namespace SOHDTT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Init sys obj 
            JalroTra.StartupBase.M_cnn = StartUp.GetConnection();
           
            // SysObj is passed by ref so the call can assign it, and the null check right after is
            // how a failed connection is detected.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj == null)
                {
                   System.Windows.MessageBox.Show("Can not connect to server. Please login again",
                       "Connection Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                   Shutdown();
                   return;
                }

                // With no command-line arguments a fixed default menu id is used instead.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.25";

                // sp.Run is reached only after M_cnn, SysObj and Menu_Id have all been set on
                // StartupBase.
                StartUp sp = new StartUp();
                sp.Run();
                // Unless the process is named ZalnoVel, the application shuts down as soon as
                // sp.Run returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();


        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
