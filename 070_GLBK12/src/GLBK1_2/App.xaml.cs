/*
 * Connects the remoting client into the shared StartupBase.SysObj, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Windows;
using System.Linq;

namespace GLBK1_2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.01";

            var startUp = new StartUp();
            startUp.Run();
        }
    }
}
