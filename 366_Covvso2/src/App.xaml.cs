/*
 * Startup handler that connects the shared system object through remoting. It takes the menu id
 * from the first command-line argument, or a fixed default when there are none, then runs the
 * report.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;


namespace Covvso2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.60.01";
            StartUp report = new StartUp();
            report.Run();
        }
    }
}
