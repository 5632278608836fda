using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using SysLib;
using System.Diagnostics;

namespace Gltcb200
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
         
            // Without a command-line argument the default menu code is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.04";

             StartUp oStartUp = new StartUp();
             oStartUp.Run();

            // When hosted inside the ZalnoVel host, the application stays alive after startup;
            // run standalone, it shuts down with exit code zero once the startup routine returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                this.Shutdown(0);
        
        }
    }
}
