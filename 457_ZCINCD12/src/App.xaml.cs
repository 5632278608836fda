using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace ZCINCD12
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Handles the Startup event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs" /> instance containing the event data.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj has to be set up before StartUp runs, since the form and queries read it.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // The first command-line argument is the menu id. With no arguments it falls back to
            // "10.15.40".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.40";
            var run = new StartUp();
            run.Run();
            this.Shutdown();
        }
    }
}
