/*
 * Starts the application by initializing the shared remote system object, taking the menu id from
 * the first command-line argument or else a fixed default, and then running the startup routine.
 */
using System.Windows;
using JalroTra;
using SysLib;
using JalroTra;
using LorlaNor;
using System;
using System.Linq;

namespace ZCBCKQKD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.70.05";
            StartUp sta = new StartUp();
            sta.Run();

        }
    }
}
