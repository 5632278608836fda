/*
 * Connects the shared system object through RemotingClient, takes the menu id from the first
 * command-line argument or a fixed default when none is given, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using LorlaNor;
using SysLib;
using JalroTra;

namespace INBK3DN
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(Object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.02.03";
            StartUp app = new StartUp();
            app.Run();
        }
    }
}
