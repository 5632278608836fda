/*
 * Startup handler that switches the loader to multi-domain, sets up the shared remote system
 * object, picks the menu id, runs StartUp, then shuts down.
 */
using System;
using System.Linq;
using System.Windows;

namespace Ingiaxlcl
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            // The first command-line argument, when present, overrides the default menu id.
            DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0)? e.Args[0].ToString() : "08.06.11";
            StartUp slt = new StartUp();
            slt.Run();

            Shutdown();
        }
    }
}
