/*
 * Initializes the shared remote system object, takes the menu id from the first command-line
 * argument or a fixed default, runs startup, then exits the process.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
namespace Glbk2
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp f = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.04";
            f.Run();
            System.Environment.Exit(0);
        }
    }
}
