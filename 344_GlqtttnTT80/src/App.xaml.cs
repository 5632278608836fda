/*
 * Starts the application: initializes StartupBase.SysObj through RemotingClient, takes Menu_Id
 * from the first command-line argument or else a fixed default, runs StartUp and shuts the
 * application down once Run returns.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace GlqtttnTT80
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);    
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.04.05";
            StartUp startup = new StartUp();
            startup.Run();
            Shutdown();
        }
    }
}
