/*
 * Connects the remote system object into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace ZCCOVVCD2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.30.15";
            new StartUp().Run();
        }
    }
}
