namespace Glso1DC {
    using System.Linq;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        private bool _contentLoaded;
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
               SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
        
            StartUp startup = new StartUp();
            
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.80");
            startup.Run();
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            System.Uri resourceLocater = new System.Uri("/GLSO1DC;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
