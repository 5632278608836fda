/*
 * Connects StartupBase.SysObj to its remote object, takes the menu id from the first command-line
 * argument, runs StartUp and then shuts the application down.
 */
using System.Linq;
using System.Windows;
using JalroTra;
namespace Cacntg
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the id falls back to "03.06.05".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.06.05";
            StartUp st = new StartUp();
            st.Run();
            Shutdown();
        }
    }
}
