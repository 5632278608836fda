/*
 * Initializes the shared remote system object, takes the menu id from the first command-line
 * argument or else a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Incd11
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
           RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
           StartupBase.Menu_Id = e.Args.Count()>0  ? e.Args[0].ToString() : "08.04.67";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
