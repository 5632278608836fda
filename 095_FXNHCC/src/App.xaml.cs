/*
 * Connects the shared remote object into StartupBase.SysObj, runs the StartUp routine and shuts
 * the application down once Run returns.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Threading;
namespace FXNHCC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            var StartUp = new FXNHCC.StartUp();
            // With no command-line arguments, the menu id falls back to the fixed default.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.09.08";
            StartUp.Run();

            this.Shutdown();
       }
}
}
