/*
 * Starts the application by setting up the shared remote system object, taking the menu id from
 * the first command-line argument or a fixed default, then running StartUp.
 */
using System.Windows;

namespace Covvth1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp start = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "10.60.04";
            start.Run();
        }
    }
}
