using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SysLib;
using Sm;
using JalroTra;

namespace TNCNTK1
{
    public partial class App : System.Windows.Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            // The first argument picks the module; without arguments it falls back to 60.04.17.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.17";

            StartUp k = new StartUp(); k.Run();
            // Unless the host process is named ZalnoVel, the application shuts down as soon as
            // Run returns.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) this.Shutdown();
        }
    }
}
