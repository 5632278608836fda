/*
 * Starts the module: it exits when launched without arguments, connects the shared remoting object
 * and applies its culture. It then stores the menu id and the record being edited from the
 * arguments and hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;

using SysLib;
using JalroTra;

namespace Apctpn9
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length < 1)
            {
                Environment.Exit(0);
            }
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            if (StartupBase.SysObj != null)
                System.Threading.Thread.CurrentThread.CurrentCulture = StartupBase.SysObj.SysCultureInfo;
            // Without a connection nothing else can run, so the user is told and the application
            // shuts down before StartUp is created.
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            StartUp _start = new StartUp();
            StartupBase.Menu_Id = ((e.Args.Count() > 0) ? e.Args[0].ToString() : "05.01.30");
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = ((e.Args.Count() > 1) ? e.Args[1].ToString() : string.Empty);
            _start.Run();
        }
    }
}
