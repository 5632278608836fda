/*
 * Starts the application by connecting the remoting client into the shared StartupBase.SysObj. If
 * that connection fails, it shows a message and shuts down; otherwise it sets the menu id and runs
 * StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace POBK3VVX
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
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            StartUp sta = new StartUp();
            // The first command-line argument is the menu id, or "10.15.05" when no arguments are
            // given.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.05";
            sta.Run();
        }
    }
}
