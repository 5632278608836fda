/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or "04.02.04" if none is given, runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace ELDELOR1F
{   
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.04";
            StartUp app = new StartUp();
            app.Run();
            this.Shutdown();
        }
    }
}
