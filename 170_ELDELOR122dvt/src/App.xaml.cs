/*
 * Starts the program: connects the shared remoting object, takes the menu id from the first
 * command-line argument or a default, then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;

namespace ELDELOR12_2dvt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.02.47";            
            
            StartUp initial = new StartUp();
            initial.Run();
        }
    }
}
