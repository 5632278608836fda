/*
 * Initialises the remote system object, takes the menu id from the first command-line argument or
 * a fixed default, runs StartUp to completion, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using SmReport;
using LorlaNor;
using JalroTra;

namespace GLTHUETK1TT80TT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.50";
            new StartUp().Run();
            Shutdown();
        }
    }
}
