/*
 * On startup, connects the remoting client object, takes the menu id from the first command-line
 * argument or a fixed default, runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace INSOLOTSD3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
                
            DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "15.07.08");
            StartUp startup = new StartUp();
            startup.Run();

            Application.Current.Shutdown();
        }
    }
}
