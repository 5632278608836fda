using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace TNCNBK2
{
    public partial class App : Application
    {
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [STAThreadAttribute()]
        public static void Main()
        {
            App app = new TNCNBK2.App();
            app.InitializeComponent();
            app.Run();
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp startUp = new StartUp();

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "59.02.01";
            startUp.Run();
        }
    }
}
