/*
 * Connects the shared StartupBase.SysObj through the remoting client, picks the menu id and then
 * hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;

namespace ZCCOLS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp s = new StartUp();
            // When a first command-line argument is given, it replaces the default menu id.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.25";
            s.Run();               
        }
    }
}
