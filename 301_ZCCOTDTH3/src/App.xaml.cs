/*
 * Initializes the remoting client into StartupBase.SysObj, takes the menu id from the first
 * argument, runs the StartUp window, then shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace ZCCOTDTH3
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the fixed default id is used, and any arguments after the first
            // are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.03";
            var window = new StartUp();
            window.Run();
            Shutdown();
        }
    }
}
