/*
 * Starts the application by initialising the shared remote object, choosing a menu id, and then
 * building and running a StartUp from a three-item connection array.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace ZalviVik
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {

            // Passed by ref, so the call can replace StartupBase.SysObj itself rather than only
            // change the object it points to.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is read; with no arguments the fixed default id
            // is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.35");
            string[] config_connection = new string[] { "F", StartupBase.Config_Path, StartupBase.Menu_Splash_Path };
            StartUp sm = new StartUp(config_connection);
            sm.Run();
        }
    }
}
