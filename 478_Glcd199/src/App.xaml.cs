/*
 * Startup sets up the remote system object, takes the menu id from the first command-line
 * argument, runs StartUp, then shuts the application down once Run returns.
 */
using JalroTra;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SysLib;

namespace Glcd199
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the menu id falls back to the fixed default.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.14.31";
            (new StartUp()).Run();
            Shutdown();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
