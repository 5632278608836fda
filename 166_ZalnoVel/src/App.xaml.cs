/*
 * Starts the program as a hidden helper window for another process. The command line must hold two
 * or three arguments: the first becomes the window title, and the second is the caller's window
 * handle written as a decimal integer. A third argument, whatever its value, makes the window send
 * a load notice back. The window is created at 1×1 pixels and off-screen, and then Startup.Run
 * shows it. With any other argument count no window is created and App.win stays null.
 */
using SmReport;
using JalroTra;
using SmErrorLib;
using System.Windows;
using System;


namespace ZalnoVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// This is the caller's window handle, and Window1 sends all its replies to it. Nothing is
        /// sent while its value is zero or below.
        /// </summary>
        public static IntPtr handleMain;
        private Startup oStart = new Startup();
        /// <summary>
        /// Window cha
        /// </summary>
        public static Window1 win = null;


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                if (e.Args.Length == 2)
                {
                    handleMain = new IntPtr(Convert.ToInt32(e.Args[1].ToString()));
                    win = new Window1(false);
                    win.Visibility = System.Windows.Visibility.Hidden;
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Title = e.Args[0];
                    win.Left = -200;
                    win.Top = -200;
                    win.Width = 1;
                    win.Height = 1;
                    Current.MainWindow = win;
                    
                    oStart.Run();

                }
                //Code dùng cho thao tác gọi từ Fast Loader 2.0
                else if (e.Args.Length == 3)
                {
                    handleMain = new IntPtr(Convert.ToInt32(e.Args[1].ToString()));
                    win = new Window1(true);//Nếu theo cách message thì gửi messge khi load xong
                    win.Visibility = System.Windows.Visibility.Hidden;
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Title = e.Args[0];
                    win.Left = -200;
                    win.Top = -200;
                    win.Width = 1;
                    win.Height = 1;
                    Current.MainWindow = win;
                    
                    oStart.Run();

                }

            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorLog.CatchMessage(e.Exception);
        }
        
    }
}
