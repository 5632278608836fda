/*
 * Starts the application: it connects the shared remote system object, takes the menu id from the
 * first command-line argument or a fixed default, and then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace ARSO2MKH
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup (object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject (ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count () > 0 ? e.Args[0].ToString () : "04.03.17");

            StartUp s = new StartUp ();
            s.Run ();
        }
    }
}
