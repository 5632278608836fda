#pragma warning disable 1591

using System;
using System.Linq;

namespace INBK1NX_2 {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private bool _contentLoaded;

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);           
            JalroTra.StartupBase.Menu_Id  = (e.Args.Count() > 0) ? e.Args[0].ToString() : "08.05.01";
            INBK1NX_2.StartUp _s = new StartUp();
            _s.Run();
            this.Shutdown();

        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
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
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            INBK1NX_2.App app = new INBK1NX_2.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
