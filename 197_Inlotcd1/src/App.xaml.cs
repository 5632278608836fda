/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or falls back to a fixed default, runs StartUp to completion, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace Inlotcd1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.88";
            var start = new StartUp();
            start.Run();
            this.Shutdown();

        }
    }
}
