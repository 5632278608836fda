/*
 * Starts the program by setting up the remote system object and taking the menu id from the first
 * command-line argument, or a fixed default, then runs StartUp and shuts down.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;

namespace Glthuebk4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.35";

            StartUp startUp = new StartUp();
            startUp.Run();

            Shutdown();


        }
    }
}
