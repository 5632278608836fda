/*
 * Starts a WPF application whose startup handler connects the shared system object, takes the menu
 * id from the first command-line argument or a default, and runs the StartUp flow before shutting
 * down.
 */
using System;
using System.Linq;
using System.Windows;

namespace ELDELOR1_2
{
    public class App : Application
    {
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.02";
            StartUp _start = new StartUp();
            _start.Run();
            Shutdown();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGenerated()]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            ELDELOR1_2.App app = new ELDELOR1_2.App();
            // Must run before app.Run, because it attaches Application_Startup to the Startup
            // event, and without that handler nothing happens after launch.
            app.InitializeComponent();
            app.Run();
        }
    }
}
