/*
 * Picks the menu id from the first command-line argument, or a fixed default, after setting up the
 * shared remote system object, then runs the startup sequence.
 */
using System;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Helpers;
using DalnoLio;
using LorlaNor;
using SysLib;

namespace ZCCT_TP
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp Booter = new StartUp();
            // With no command-line argument the default menu id is used; otherwise the first
            // argument is taken as is.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.60.20";

            Booter.Run();
        }
    }
}
