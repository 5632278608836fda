using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace FAHSPB
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Insert code required on application startup to make sure remoting is correctly configured
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument selects the menu id. Without arguments, the fixed
            // default is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.01.06";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
