/*
 * Sets loader optimization, initializes the shared remote object StartupBase.SysObj, stores the
 * menu id and runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using SysLib;
using LorlaNor;

namespace Smtrcnghct
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no command-line arguments the menu id falls back to a fixed default.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.60";
            StartUp xuly = new StartUp();
            xuly.Run();
        }
    }
}
