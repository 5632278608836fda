/*
 * At startup, connects the shared StartupBase.SysObj through remoting, then runs StartUp with a
 * menu id from the first command-line argument, or "02.70.00" when there is none.
 */
using System.Linq;
using System.Windows;
using SysLib;

namespace SMBPHT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp start = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.70.00";
            start.Run();
        }
    }
}
