/*
 * Starts the program only when it gets exactly two or three command-line arguments: the first
 * becomes the window title and the second is parsed as the main program's window handle. Both
 * cases build a hidden, off-screen Window1 and run Startup, which shows it; the three-argument
 * case also makes the window report back once it has loaded. Unhandled dispatcher exceptions go to
 * the error log.
 */
using System;
using System.Windows;
using SmErrorLib;

namespace ZalnoVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Target of every message the window sends back; zero or negative values turn that sending
        /// off.
        /// </summary>
        public static IntPtr handleMain;
        Startup oStart = new Startup();
        public static Window1 win = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {             
            try
            {
                // Only the count of arguments is checked; the third argument's content is never
                // read.
                if (e.Args.Length == 2)
                {
                    // Convert.ToInt32 throws on non-numeric text, and the catch below shows that
                    // error instead of opening a window.
                    handleMain = new IntPtr(Convert.ToInt32(e.Args[1].ToString()));
                    win = new Window1(false);
                    win.Visibility = System.Windows.Visibility.Hidden;
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    win.Title = e.Args[0];
                    // A 1x1 window at -200,-200 stays off screen even after Startup.Run shows it,
                    // yet still owns a window handle for messages.
                    win.Left = -200;
                    win.Top = -200;
                    win.Width = 1;
                    win.Height = 1;
                    oStart.Run();
                }
                else if (e.Args.Length == 3)
                {
                    handleMain = new IntPtr(Convert.ToInt32(e.Args[1].ToString()));
                    // True makes the window send a framed load confirmation to handleMain once
                    // loaded.
                    win = new Window1(true);
                    win.Visibility = System.Windows.Visibility.Hidden;
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    win.Title = e.Args[0];
                    win.Left = -200;
                    win.Top = -200;
                    win.Width = 1;
                    win.Height = 1;
                    oStart.Run();
                }
            }
            catch(Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorLog.CatchMessage(e.Exception);
            
        }
    }
}
