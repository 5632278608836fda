#pragma warning disable 1591

using System.Linq;

namespace Zccovvkcgv {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        private bool _contentLoaded;

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count()>0 ? e.Args[0].ToString(): "10.81.60";
            new StartUp().Run();
            if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                System.Windows.Application.Current.Shutdown();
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
            System.Uri resourceLocater = new System.Uri("/Zccovvkcgv;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Zccovvkcgv\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            Zccovvkcgv.App app = new Zccovvkcgv.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
