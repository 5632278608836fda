/*
 * Starts the app: it connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, and then runs StartUp.
 */
using System.Linq;
using System.Windows;
using SysLib;
using DalnoLio;
namespace Glthuebk3TT80
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id= (e.Args.Count()>0)? e.Args[0].ToString(): "35.03.13";
            StartUp start = new StartUp();
            start.Run();
        }

    }
}
