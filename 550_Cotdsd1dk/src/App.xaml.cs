/*
 * Startup handler that connects the shared system object through remoting, takes the menu id from
 * the first command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
namespace Cotdsd1dk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString(): "38.95.30";
            StartUp run = new StartUp();
            run.Run();                       
        }
    }
}
