using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace SOKBPH
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Application startup
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Init RemoteObject
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // End Init RemoteObject

            StartUp pgr = new StartUp();
            // The first command-line argument sets the menu id. Without arguments the built-in
            // default id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.23";
            pgr.Run();
        }
    }
}
