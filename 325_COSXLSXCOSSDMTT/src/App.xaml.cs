/*
 * Starts the report module: the command-line argument or a fixed default selects the menu, the
 * client remote object is prepared, and StartUp runs.
 */
namespace COSXLSX.COSSDMTT
{
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using JalroTra;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = System.LoaderOptimization.MultiDomain;

            // StartupBase.SysObj is filled here because StartUp.Run reads command info, options
            // and system variables through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // When no argument is passed, the menu id falls back to "12.20.60".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.20.60";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
