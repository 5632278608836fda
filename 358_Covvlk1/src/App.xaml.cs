/*
 * Starts the program by connecting the shared remote system object, taking the menu id from the
 * first command-line argument or a fixed default, then running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace Covvlk1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp Appl = new StartUp();

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.73.85";
            Appl.Run();

        }
    }
}
