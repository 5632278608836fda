/*
 * Startup handler connects the shared remote system object, sets Menu_Id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using SysLib;

namespace COTKTH2_TG
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.20.05";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
