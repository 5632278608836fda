/*
 * Starts the program: it connects the shared system object through the remoting client, takes the
 * menu id from the first command-line argument or falls back to a default, and then runs StartUp.
 */
using System.Windows;
using System.Linq;
using SysLib;
using JalroTra;

namespace ZCCOVVTH3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var objMenu = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.60.13";
            objMenu.Run();
        }
    }
}
