/*
 * Startup handler for the application. It sets the loader optimization and connects the shared
 * StartupBase.SysObj through the remoting client. It then takes the menu id from the first
 * command-line argument, or a fixed default when there is none, and runs StartUp.
 */
using System;
using System.Windows;
using JalroTra;
using System.Linq;
using LorlaNor;

namespace COSXLSX.BKPBSLSX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {

        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization =
                LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            //Menu_Id dung cho Debug
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.03.30";

            var su = new StartUp();
            su.Run();
        }
    }
}
