/*
 * Starts the program: connects the shared system object through remoting, takes the menu id from
 * the first command-line argument or a built-in default, then runs the report startup.
 */
using System.Windows;
using SysLib;
using JalroTra;
using System.Linq;

namespace Inth3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.07");
            (new StartUp()).Run();
        }

    }
}
