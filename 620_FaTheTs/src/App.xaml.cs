/*
 * Startup handler connects the shared system object through remoting, takes the menu id from the
 * first command-line argument or a fixed default, and hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;

namespace FaTheTs
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp objStartUp = new StartUp();                  
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.03.32";
            objStartUp.Run();
        }
    }
}
