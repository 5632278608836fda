/*
 * Starts the app: sets up the shared system object through remoting, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace COHDBK1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Runs before StartUp, so FrmLoc later copies an initialised StartupBase.SysObj.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.07.16";

            StartUp obj = new StartUp();
            obj.Run();
        }
    }
}
