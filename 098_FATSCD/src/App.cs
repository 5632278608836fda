/*
 * Startup handler connects the remote client object shared through StartupBase.SysObj, takes the
 * menu id from the first command-line argument or a fixed default, runs StartUp, then ends the
 * process.
 */
using System;
using System.Linq;
using System.Windows;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp tmpStartup = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.01.03";

            tmpStartup.Run();
            Environment.Exit(0);
        }
    }
}
