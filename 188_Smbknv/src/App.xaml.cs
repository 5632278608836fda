/*
 * Starts the app: connects the remote system object, takes the menu id from the first argument or
 * a fixed default, then runs StartUp.
 */
using System;
using System.Linq;

namespace Smbknv
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "01.30.25"; 
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
