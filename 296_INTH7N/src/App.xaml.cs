/*
 * Starts the report: connects the shared remoting system object, takes the menu id from the first
 * command-line argument or a built-in default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using SysLib;

namespace INTH7N
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            var StartUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.27";
            StartUp.Run();
            Shutdown();
        }
    }
}
