/*
 * Connects the shared remote system object, picks the menu id, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Glctkc
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument chooses the menu id; with no arguments the fixed
            // default is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.21.05";
            StartUp startup = new StartUp();
            startup.Run();

        }
    }
}
