/*
 * Initializes the shared remote object, takes the menu id from the first command-line argument or
 * a default, then runs the StartUp logic, which opens the dialog.
 */
using System;
using System.Linq;
using System.Windows;

namespace SmNamKy
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.01.17";
            StartUp _su = new StartUp();
            _su.Run();
        }
    }
}
