/*
 * Starts the program: connects StartupBase.SysObj through remoting, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp.
 */
namespace SOTH5
{
    using System;
    using System.Windows;

    using JalroTra;

    using SysLib;
    using System.Linq;

    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.35";
            StartUp SmartRun = new StartUp(); SmartRun.Run();

        }
    }
}
