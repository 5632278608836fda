/*
 * Connects the shared system object through the remoting client, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace COSXLT.COTHE_GTSP2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "11.20.36";
            var oInfo = new StartUp();
            oInfo.Run();
        }
    }
}
