/*
 * Connects the remote system object, picks the menu id, then runs StartUp and shuts the
 * application down when it returns.
 */
using System;
using System.Linq;
using System.Windows;

namespace GLCTCLTG
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first command-line argument is the menu id; with no arguments the default
            // "02.04.25" is used.
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.04.25";
            StartUp pro = new StartUp();
            pro.Run();
            Shutdown();
        }

    }
}
