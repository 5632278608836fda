/*
 * Initialises the shared StartupBase.SysObj through remoting, stores the menu id in
 * StartupBase.Menu_Id (the first command-line argument, or "05.11.01" when none is given), then
 * runs StartUp.
 */
using System.Windows;
using JalroTra;
using SysLib;

namespace Arnhkh
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp objMain = new StartUp();
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0] : "05.11.01";
            objMain.Run();
        }
    }
}
