/*
 * Starts the program: connects the shared remoting object and takes the first command-line
 * argument as the menu id, using a fixed default when there is none. It then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace COTKTH2_COL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "09.20.03";
            StartUp r = new StartUp();
            r.Run();
        }

    }
}
