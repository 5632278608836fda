/*
 * Starts the program: it connects the shared StartupBase.SysObj through remoting, picks the menu
 * id and runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace COTDCD2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // The first command-line argument, if any, becomes the menu id; with no arguments the
            // fixed default id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.89.23";
            StartUp stup = new StartUp();
            stup.Run();
        }
    }
}
