/*
 * Startup binds the shared remote system object, takes the menu id from the first command-line
 * argument (default "05.03.08"), runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;

namespace Poth1_NK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.03.08";
            StartUp grid = new StartUp();
            grid.Run();

            Shutdown();
        }

    }
}
