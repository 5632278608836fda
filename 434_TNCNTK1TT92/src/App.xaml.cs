using JalroTra;
using LorlaNor;
using SysLib;
using System;
using System.Linq;
using System.Windows;

namespace TNCNTK1_TT92
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.04";
            new StartUp().Run();

            // Inside ZalnoVel the application keeps running; run alone, it shuts down once
            // StartUp.Run returns.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
