/*
 * Binds the shared system object through remoting, takes the menu id from the first command-line
 * argument, then hands control to StartUp.
 */
using DalnoLio;
using SysLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SmBcNhanh
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // With no arguments the menu id falls back to a fixed default.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "08.04.51";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
