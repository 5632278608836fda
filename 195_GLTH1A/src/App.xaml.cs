/*
 * Startup connects the remoting client into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a default, runs StartUp, and then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace GLTH1A
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.38";

            StartUp obj = new StartUp();
            obj.Run();
            this.Shutdown();
        }

    }
}
