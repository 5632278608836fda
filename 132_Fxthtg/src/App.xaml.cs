/*
 * Initialises the shared SysObj through the remoting client, takes the menu id from the first
 * argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace Fxthtg
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "25.05.03");
            var mstart = new StartUp();
            mstart.Run();
        }
    }
}
