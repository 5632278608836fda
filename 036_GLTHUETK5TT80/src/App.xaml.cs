/*
 * Connects the shared remote object, takes the menu id from the first command-line argument or a
 * fixed default, runs a StartUp instance, then ends the application with exit code 0.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;
namespace GLTHUETK5TT80
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.04.11";
            StartUp App = new StartUp();
            App.Run();
            Shutdown(0);
        }
    }
}
