/*
 * Connects the remote system object, takes the menu id from the first command-line argument or
 * else a fixed default, and then runs StartUp.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Arttbk3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0] : "04.04.07";
            var oStartUp = new StartUp();
            oStartUp.Run();
        }
    }
}
