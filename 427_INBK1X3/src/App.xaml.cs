/*
 * Sets up the remote system object, takes the menu id from the first command-line argument or a
 * fixed default, runs StartUp, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace INBK1X_3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.06";

            
            StartUp Init = new StartUp();
            Init.Run();
            this.Shutdown();
        }
    }
}
