/*
 * Starts the WPF application: OnStartup sets up the remoting client into StartupBase.SysObj,
 * stores a menu id taken from the first command-line argument or a fixed default, then runs
 * StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;


namespace Glctpb
{
    class App : Application
    {
        [STAThread]
        static void Main(string[] args)
        {
            App app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // SysObj is filled before StartUp runs, and the dialogs pass it to each
            // ExMessageBox.Show call.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "02.01.04");
            (new StartUp()).Run();

            // After StartUp runs, the application shuts down unless the process is named
            // ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}
