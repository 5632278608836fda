/*
 * Starts the WPF application. On startup it connects the shared system object through remoting and
 * takes the menu id from the first command-line argument, or a fixed default when there is none.
 * It then runs StartUp and may shut down afterwards.
 */
using System;
using System.Windows;
using System.Linq;

using SysLib;
using JalroTra;

namespace NorroRo
{
    class App : Application
    {
        [STAThread]
        static void Main(string[] args)
        {
            var app = new App();
            app.Run();
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.81.05";

            new StartUp().Run();

            // Shuts down unless the host process is named ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}
