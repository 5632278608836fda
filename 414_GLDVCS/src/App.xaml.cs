/*
 * Connects the remoting client into the shared StartupBase.SysObj, takes the menu id from the
 * first command-line argument or a fixed default, and runs StartUp.
 */
using System;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Linq;

namespace GLDVCS
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp oStartUp = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.51";
            oStartUp.Run();
        }
    }
}
