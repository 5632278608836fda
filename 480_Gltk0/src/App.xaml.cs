/*
 * Startup handler connects the shared remote system object, picks the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace Gltk0
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp startUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.19.01";
            startUp.Run();
        }
    }
}
