/*
 * Handles application startup: it connects the shared remote object, chooses a menu id and runs
 * StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace SmPermissionQs
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            var start = new StartUp();
            // Only the first command-line argument is read; with no arguments the fixed default id
            // applies.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.04.08";
            start.Run();
        }
    }
}
