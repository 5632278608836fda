/*
 * Connects the shared remote system object, sets the menu id and runs the startup, which builds
 * everything else from those static members.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Covvnhvv
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startUp = new StartUp();
            // Only the first argument is read; with none, the fixed id "10.03.02" is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.02";
            startUp.Run();
        }
    }
}
