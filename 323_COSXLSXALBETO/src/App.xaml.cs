/*
 * Sets up the shared StartupBase.SysObj through SysLib.RemotingClient, takes Menu_Id from the
 * first command-line argument or a fixed default, then runs the StartUp browse screen.
 */
using System.Linq;

namespace COSXLSX.ALBETO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp startUp = new COSXLSX.ALBETO.StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.16.04";
            startUp.Run();
        }
    }
}
