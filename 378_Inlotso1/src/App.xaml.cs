using JalroTra;
using System;
using System.Linq;
using System.Windows;

namespace Inlotso1
{
    // <summary>
    // Interaction logic for App.xaml
    // </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Sets up the remote system object before the menu id and StartUp.Run, which read it.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            /// Load the Menuid for access database

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.86";
            // The first command-line argument, if any, selects the menu id, which must be set
            // before Run.
            StartUp ss = new StartUp();
            ss.Run();

            Shutdown();
        }
    }
}
