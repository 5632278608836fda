/*
 * Starts the program by setting up the remote system object and taking the menu id from the first
 * command-line argument, or a fixed default, before running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace Fabktscbp
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "20.05.36";

            StartUp workerProcess = new StartUp();
            workerProcess.Run();
            Shutdown();
        }
    }
}
