/*
 * Initialises the remote client object into StartupBase.SysObj, sets Menu_Id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
namespace Arso5
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            var startup = new StartUp();
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.05.18";
            startup.Run();
        }
    }
}
