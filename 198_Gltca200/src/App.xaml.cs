using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;
using System.Diagnostics;



namespace Gltca200
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// If remoting setup throws, the error is swallowed and startup carries on regardless.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            }
            catch (Exception)
            {
                // ignored
            }
            // The first command-line argument selects the menu; with no arguments the default menu
            // id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.07";
            new StartUp().Run();
            // Shut down only when not hosted in a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown();
        }
    }
}
