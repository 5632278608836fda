#pragma warning disable 1591

namespace Inth3N {
    using System.Linq;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private bool _contentLoaded;
        
        /// <summary>
        /// Application_Startup
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
			SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
			JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.02.10";
			
			StartUp appstartup = new StartUp();
			appstartup.Run();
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
            // The app.xaml this code was generated from is not in the source; its Startup hook is
            // wired above, so no markup is loaded.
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
