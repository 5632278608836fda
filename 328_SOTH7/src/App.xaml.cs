/*
 * Starts the program by connecting the shared system object, choosing which menu id to open and
 * running the main startup.
 */
using System;
using System.Windows;
using JalroTra;
using System.Linq;

namespace SOTH7
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp objMain = new StartUp();
            // The first command-line argument becomes the menu id; with no arguments the fixed
            // default id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.40";
            objMain.Run();
        }
    }
}
