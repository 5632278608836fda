/*
 * Startup connects the shared remoting object into StartupBase.SysObj, sets the menu id from the
 * first command-line argument or a default, then runs StartUp.
 */
using System.Windows;
using JalroTra;

namespace TNCNBK05_TT92
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "60.04.37";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
