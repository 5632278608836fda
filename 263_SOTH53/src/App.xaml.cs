/*
 * Starts the program: initialises StartupBase.SysObj through the remoting client, takes the menu
 * id from the first argument or a default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SOTH5_3.Properties;

namespace SOTH5_3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.02.67";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
