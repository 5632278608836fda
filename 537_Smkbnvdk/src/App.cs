/*
 * On startup, initializes the shared remote system object, takes the menu id from the first
 * command-line argument or falls back to a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Smkbnvdk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.30.30";

            StartUp su = new StartUp();
            su.Run();
        }
    }
}
