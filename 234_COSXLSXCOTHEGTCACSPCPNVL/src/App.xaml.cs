/*
 * Starts the application by setting the loader optimization, connecting the shared system object
 * through remoting, choosing the menu id and then handing control to StartUp.Run.
 */
using System;
using System.Configuration.Assemblies;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Sm;
using Britevex.Windows;
using JalroTra;



namespace COSXLSX.COTHE_GTCACSP_CPNVL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;           
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // With no command-line argument a fixed default menu id is used; Run later looks up
            // the command information by this id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.04.25";

            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
