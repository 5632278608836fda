/*
 * Starts the program: it connects the shared system object through remoting, takes the menu id
 * from the first command-line argument or a fixed default, then runs StartUp.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;

using SysLib;
using SmErrorLib;
using JalroTra;

#endregion

namespace Glnhtk0
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp _Startup = new StartUp();

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.19.04";

            _Startup.Run();
        }
    }
}
