/*
 * On startup, connects the shared system object, takes the menu id from the first command-line
 * argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

using SysLib;

namespace APCD2SS
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.13.25";
            StartUp _app = new StartUp();
            _app.Run();
        }
    }
}
