/*
 * Starts the program by setting up the shared remote system object, taking the menu id from the
 * first command-line argument or a default, and running the tax browse.
 */
using System.Linq;

namespace Sothue
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            StartUp x = new StartUp();
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.45.05";
            x.Run();
        }
    }
}
