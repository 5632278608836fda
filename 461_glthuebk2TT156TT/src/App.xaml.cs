using System;
using System.Linq;
using System.Windows;

namespace glthuebk2TT156TT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The remote system object must be initialized before Run, because Run reads options
            // through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            // The first command-line argument is the menu id. Without one, a fixed id is used.
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.11");

            StartUp startInfo = new StartUp();
            startInfo.Run();
            // Do not load your Window at startup to save on application startup time.
        }
    }

}
