/*
 * Starts the program: sets up the remote system object, picks the menu id and runs the StartUp
 * flow, then ends the application when that flow returns.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace GLSO1FC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp auto = new StartUp();
            // The first command-line argument is the menu id; with no arguments a fixed default id
            // is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.04.78";
            auto.Run();
            Shutdown();
        }
    }
}
