using System;
using System.Windows;
using System.Windows.Threading;

namespace Database
{
    public class App : Application
    {
        public App()
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Shows the exception and then its inner exception in a second box. Setting Handled keeps
        /// the application running after a UI-thread exception instead of terminating it.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.ToString());
            if (e.Exception.InnerException != null)
                MessageBox.Show(e.Exception.InnerException.ToString());
            e.Handled = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("FrmMain.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.STAThreadAttribute()]
        public static void Main()
        {
            Database.App app = new Database.App();
            // Sets StartupUri to FrmMain.xaml; it must run before Run so the main window opens.
            app.InitializeComponent();
            app.Run();
        }
    }
}
