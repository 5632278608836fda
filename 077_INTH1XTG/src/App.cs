/*
 * Startup handler: connects the shared system object over remoting, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib; 

namespace INTH1XTG
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp f = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.07"; 
            f.Run();
        }
    }
}
