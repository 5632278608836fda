namespace COVVKBBTPB {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private void Application_Startup(object sender, StartupEventArgs e) {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp Start = new StartUp();
                JalroTra.StartupBase.Menu_Id = e.Args.Count<string>() > 0 ? e.Args[0].ToString() : "10.81.50";
                Start.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            COVVKBBTPB.App app = new COVVKBBTPB.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
