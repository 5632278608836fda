/*
 * Startup handler connects the shared system object, picks the menu id, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace Zcbcthlsnam
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument, when present, replaces the default menu id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.07.03";
            StartUp s = new StartUp();
            s.Run();
        }
    }
}
