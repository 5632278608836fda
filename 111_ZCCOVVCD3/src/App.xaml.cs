/*
 * Starts the application by initialising the remoting client into the shared StartupBase.SysObj,
 * taking the menu id from the first command-line argument or a fixed default, then running
 * StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace ZCCOVVCD3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            //call main app
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "10.04.13";
            StartUp objStart = new StartUp();
            objStart.Run();
        }
    }
}
