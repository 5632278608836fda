/*
 * Connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace ARCD1SS
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (e.Args.Count() > 0)
                StartupBase.Menu_Id = e.Args[0].ToString();
            else StartupBase.Menu_Id = "04.06.36";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
