/*
 * Connects the remote system object, picks a menu id from the first command-line argument or a
 * fixed default, runs the startup routine and then shuts the application down.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Services;
using System.Windows;
using DalnoLio;
using SysLib;


namespace AccountingPeriodFilters
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string DefaultCurrencyCode = "VND";


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is read, and any others are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.04.02";
            new StartUp().Run();
            this.Shutdown();
        }
    }

}
