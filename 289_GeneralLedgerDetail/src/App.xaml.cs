/*
 * Initializes the remote system object, takes the menu id from the first command-line argument or
 * a fixed default, runs StartUp, then shuts the application down.
 */
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace GeneralLedgerDetail
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0] : "02.14.45";
            StartUp xuly = new StartUp();
            xuly.Run();
            Shutdown();
        }
    }
}
