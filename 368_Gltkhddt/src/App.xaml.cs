/*
 * Starts the program. It connects the shared remote system object, takes the menu id from the
 * first command-line argument (default "04.30.17"), then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;

namespace Gltk_hddt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp oStartUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.17";

            oStartUp.Run();
        }
    }
}
