/*
 * Startup connects the shared system object through remoting, picks the menu id, then runs the
 * StartUp flow.
 */
using System;
using System.Windows;
using System.Linq;

namespace FABCTGTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Without command-line arguments, the fixed default menu id is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.05.22";
            StartUp StartUp = new StartUp();
            StartUp.Run();
        }
    }
}
