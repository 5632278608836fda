/*
 * Starts the program: connects the shared system object through remoting, takes the menu id from
 * the first command-line argument or a built-in default, runs StartUp, then shuts the application
 * down.
 */
using System;
using System.Windows;
using SysLib;
using JalroTra;
using System.Linq;

namespace SOHDCDK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (e.Args.Count() > 0)
            {
                StartupBase.Menu_Id = e.Args[0].ToString();
            }
            else
            {
                StartupBase.Menu_Id = "04.30.21";
            }
            StartUp startup = new StartUp();
            startup.Run();
            this.Shutdown();
        }
    }
}
