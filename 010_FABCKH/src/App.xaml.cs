/*
 * Starts the program by connecting the shared system object over remoting, choosing the menu id
 * from the first command-line argument or a fixed default, and handing control to StartUp.Run.
 */
namespace FABCKH {
    using System;
    using System.Linq;
    using System.Data.SqlClient;
    using System.Windows;
    using LorlaNor;
    using SmErrorLib;
    using JalroTra;
    using SmReport;
    using Infragistics.Windows.DataPresenter;
    using LorlaNor.SM.FormBrowse;
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
            // This must come first, because Run reads the command row and options through
            // StartupBase.SysObj.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.07.05";
            StartUp StartUp = new StartUp();
            StartUp.Run();
        }
    }
}
