/*
 * Initialises the remote system object, sets the menu id from the first command-line argument or a
 * fixed default, runs StartUp, then shuts down.
 */
using System;
using System.Linq;
using JalroTra;
using System.Windows;

namespace GLSO4
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartUp.SysObj);         StartUp s = new StartUp();
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "02.06.54");
            s.Run();
            this.Shutdown();
        }
    }
}
