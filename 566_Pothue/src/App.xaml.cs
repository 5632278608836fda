/*
 * Starts the application: it connects the shared remote system object, picks the menu id, then
 * runs the browse.
 */
using System.Linq;
using System.Windows;

namespace Pothue
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp m = new StartUp();
            // The first command-line argument is the menu id; without one, a fixed default is
            // used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.45.05";
            m.Run();
        }
    }
}
