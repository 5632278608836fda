/*
 * Reads the report's menu id from the first command-line argument, falling back to a fixed default
 * when there is none, then starts the report through StartUp.Run.
 */
namespace COSXLSX.BKTHCPHS
{
    using System;
    using System.Linq;
    using System.Windows;
    using JalroTra;
    using SysLib;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = System.LoaderOptimization.MultiDomain;
            // Connects the shared system object before anything else runs, because StartUp and
            // FormLoc read settings and run queries through StartupBase.SysObj.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.03.15";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
