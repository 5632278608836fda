/*
 * Starts the program by filling the shared StartupBase.SysObj through remoting, taking the menu id
 * from the first command-line argument (or a fixed default), then running StartUp.
 */
using System.Linq;

namespace COHDTH42
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.07.04";
            StartUp objStartUp = new StartUp();
            objStartUp.Run();
        }
    }
}
