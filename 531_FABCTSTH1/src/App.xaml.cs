using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace FABCTSTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int Custom = 0;
            // StartupBase.SysObj must be set before Run, because the filter dialog reads it on
            // load.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj); // was (..., Custom): SysLib has no int overload, this one reads the default server path
            var startUp = new StartUp();
            // The first command-line argument is the menu id. Without one, "20.03.20" is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.03.20";
            startUp.Run();
        }
    }
}
