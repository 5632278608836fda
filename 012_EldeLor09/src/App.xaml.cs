/*
 * Connects the client remote object into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Windows;
using SysLib;
using JalroTra;

namespace EldeLor09
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // thiet lap ket noi server

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp _StartUp = new StartUp();

            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "40.15.05";

            _StartUp.Run();
            Shutdown();
        }
    }
}
