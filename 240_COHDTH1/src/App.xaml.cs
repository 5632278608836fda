/*
 * Connects the shared remote system object, sets the menu id and starts StartUp.
 */
using System;
using System.Windows;
using DalnoLio;
using SysLib;
using System.Linq;
namespace COHDTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument, when given, becomes the menu id; otherwise the
            // fixed default is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.07.17";
            (new StartUp()).Run();
        }
    }
}
