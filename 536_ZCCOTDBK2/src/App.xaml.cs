/*
 * Starts the program by connecting the shared system object through remoting and taking the menu
 * id from the first command-line argument, or a fixed default when there is none. It then runs
 * StartUp, which blocks until the session ends, and shuts the application down.
 */
using System;
using System.Windows;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Linq;
namespace ZCCOTDBK2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.01";
            StartUp su = new StartUp();

            su.Run();

            Shutdown();
        }
    }
}
