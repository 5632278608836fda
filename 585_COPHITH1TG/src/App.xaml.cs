/*
 * Connects the shared system object through the remoting client, takes the menu id from the first
 * command-line argument or a fixed default, then runs the report startup.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using JalroTra;

namespace COPHITH1_TG
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.30.06";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
