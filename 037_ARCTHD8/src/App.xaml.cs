using System;
using System.Linq;
using System.Threading;
using System.Windows;
using JalroTra;
using SysLib;

namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Fills StartupBase.SysObj. The thread culture is switched only when that succeeded.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj != null)
                Thread.CurrentThread.CurrentCulture = StartupBase.SysObj.SysCultureInfo;

            // A failed connection shows a message and ends the application.
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again",
                    "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            var xx = new StartUp();

            // Khi mở từ form khác thì Arg[0] là Menu_Id, Arg[1] là Id Phiếu cần chọn lên để view

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.20";
            // The second argument is the voucher key to preselect; empty means none.
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;

            xx.Run();
            
        } 
      
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            
        }
    }
}
