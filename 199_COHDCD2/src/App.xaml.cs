/*
 * Connects StartupBase.SysObj through RemotingClient, picks the menu id, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;


namespace COHDCD2 {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        void Application_Startup(object sender, StartupEventArgs e) {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // The first command-line argument is the menu id; with no arguments the built-in
            // default is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.07.18";

            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
