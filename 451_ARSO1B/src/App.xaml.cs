/*
 * Starts the program: connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed fallback, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace ARSO1B
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.02.68";
            StartUp s = new StartUp();
            s.Run();
        }
    }

}
