/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default, runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace GLThueLoaiKK
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp v = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.05.05";
            v.Run();
            this.Shutdown();
        }
    }
}
