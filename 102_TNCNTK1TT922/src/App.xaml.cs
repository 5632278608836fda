/*
 * Initialises the remote system object, takes the menu id from the first command-line argument or
 * a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using SysLib;
using JalroTra;
using SmErrorLib;

namespace TNCNTK1_TT92_2
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.03";
            StartUp c = new StartUp();
            c.Run();
            // The application ends after the run unless the process is ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown(0);
        }
    }
}
