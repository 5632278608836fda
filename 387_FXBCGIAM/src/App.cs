/*
 * Starts the WPF application and hands control to StartUp. Startup connects the shared remoting
 * object, picks the menu id from the command line and runs StartUp.
 */
#pragma warning disable 1591

namespace FXBCGIAM {
    using System;
    using System.Linq;
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private bool _contentLoaded;
        
        private void Application_Startup(object sender, StartupEventArgs e) {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first command-line argument, when given, becomes the menu id that selects this
            // report's command settings; with no arguments the id "25.05.02" is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.05.02";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            System.Uri resourceLocater = new System.Uri("/FXBCGIAM;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
