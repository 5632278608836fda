/*
 * Starts the application by setting the loader optimization, initializing the remote client object
 * into StartupBase.SysObj, choosing the menu id and running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;

namespace POBKTK1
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
            // The first command-line argument is the menu id; with no arguments the fixed default
            // is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.13.02";
            StartUp startUp = new StartUp();
            startUp.Run();
            }
        }
    }
