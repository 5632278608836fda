/*
 * Starts the WPF application by binding the remoting client into StartupBase.SysObj, taking the
 * menu id from the first command-line argument (or a fixed default), running StartUp and then
 * shutting down.
 */
using System;
using System.Windows;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using System.Linq;

using System.Data.SqlClient;



namespace COdynamicTH1
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "38.89.02");
            StartUp app = new StartUp();
            app.Run();
            Shutdown();
        }
    }
}
