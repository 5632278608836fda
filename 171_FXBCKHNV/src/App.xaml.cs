/*
 * Connects the remoting client into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace FXBCKHNV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App 
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? (e.Args[0].ToString()) : "25.07.08";
            StartUp _startup = new StartUp();
            _startup.Run();
        }
    }
}
