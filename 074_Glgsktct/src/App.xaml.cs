/*
 * Startup handler: binds the remoting client into StartupBase.SysObj, logs the server path through
 * a format string read from AppIni, then sets the menu id and runs StartUp before the process-name
 * check.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using SmErrorLib;
using System.Data.SqlClient;
using JalroTra;

namespace Glgsktct
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            ErrorLog.AddMsg(string.Format(AppIni.GetStr("SRV.ServerPath"), StartupBase.SysObj.GetServerPath()), "SrvPath");  

            // Menu id is the first command-line argument when one is given, otherwise the fixed
            // default.
            StartupBase.Menu_Id = e.Args!=null && e.Args.Count()>0 ? e.Args[0].ToString() : "02.05.10";
            StartUp startUp = new StartUp();
            startUp.Run();
            // Shuts down unless running inside ZalnoVel.
            if(!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                this.Shutdown();
        }
    }
}
