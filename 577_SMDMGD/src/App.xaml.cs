/*
 * Startup handler that connects the shared system object, takes the menu id from the first
 * command-line argument or a default, then runs the browse screen.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using SysLib;

namespace SMDMGD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startup = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.01.25";
            // Run reads SysObj and Menu_Id, so both are set before it.
            startup.Run();
        }
    }
}
