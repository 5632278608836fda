/*
 * Startup connects the shared remote object, takes the menu id from the first command-line
 * argument, runs the StartUp object, then shuts the application down.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Smtrnghiem
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp myApp = new StartUp();
            // With no arguments the fixed default id is used, and any arguments after the first
            // are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.59";
            myApp.Run();

            // Shutdown comes after Run, so the application ends once Run returns.
            base.Shutdown();
        }
    }
}
