/*
 * Connects the shared system object, sets the menu id and then hands control to the report's
 * StartUp routine.
 */
using System;
using System.Linq;
using System.Windows;

namespace FABCKHTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // With no command-line argument the default "20.07.11" is used; Run looks up its
            // command row by this id.
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "20.07.11";

            StartUp Run = new StartUp();
            Run.Run();
        }
    }
}
