/*
 * At startup, connects StartupBase.SysObj through the remoting client, takes the menu id from the
 * first command-line argument or a default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.02";
            StartUp s = new StartUp();
            s.Run();
        }
    }
}
