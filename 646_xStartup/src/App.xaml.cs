/*
 * Starts the application by handing the Startup event's sender to a new Startup instance; IsXBAP
 * reports whether the application is running hosted inside a browser.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;


namespace xStartup
{
    public partial class App : Application
    {
        public App()
        {

        }

        public static bool IsXBAP
        {
            get { return BrowserInteropHelper.IsBrowserHosted; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Startup s = new Startup();

            if (e.Args.Length == 0)
                s.Run(sender, null);
            else
                s.Run(sender, (object)e.Args[0] as NavigationWindow);
        }
    }
}
