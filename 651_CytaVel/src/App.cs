/*
 * On startup, fills the shared remote object, picks a menu id from the command line, then hands
 * control to StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Windows.Interop;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is read; with no arguments the fixed default id is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.02");

            StartUp s = new StartUp();
            s.Run();
        }
    }
}
