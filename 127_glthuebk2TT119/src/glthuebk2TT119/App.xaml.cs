/*
 * Sets up the remote client object, takes the menu id from the first command-line argument or a
 * built-in default, and then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace glthuebk2TT119
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.15";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
