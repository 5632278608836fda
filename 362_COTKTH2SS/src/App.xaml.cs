/*
 * Starts the program: connects the shared system object through remoting, takes the menu id from
 * the first command-line argument or a fixed default, runs StartUp, then shuts the application
 * down.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COTKTH2_SS
{
    /// <summary>
    /// Logic tương tác cho App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.20.07";
            var Start = new StartUp();
            Start.Run();
            Shutdown();
        }
    }
}
