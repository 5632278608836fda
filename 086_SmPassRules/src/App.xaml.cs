/*
 * Connects the remoting client into StartupBase.SysObj, takes the menu id from the first
 * command-line argument, runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;

namespace SmPassRules
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var startup = new StartUp();
            // Without arguments, a fixed default menu id is used.
            StartupBase.Menu_Id = e.Args.Count()>0?e.Args[0].ToString():"01.04.06";
            startup.Run();
            Shutdown();
        }
    }
}
