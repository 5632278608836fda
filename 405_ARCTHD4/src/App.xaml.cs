/*
 * Connects the shared remote system object and copies its culture to the current thread. If that
 * fails, it shows an error and shuts down. Otherwise it takes the menu id and the record being
 * edited from the command-line arguments and runs the voucher startup.
 */
using System.Windows;
using System.Threading;
using SysLib;
using JalroTra;
using SmVoucherLib;

namespace ARCTHD4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj != null)
                Thread.CurrentThread.CurrentCulture = JalroTra.StartupBase.SysObj.SysCultureInfo;
            if (JalroTra.StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK,
                                MessageBoxImage.Information);
                Shutdown();
                return;
            }
            var startup = new StartUp();
            // With no arguments the menu id is 04.01.16 and the edited record is empty.
            JalroTra.StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "04.01.16";
            StartUpTrans.Editing_Stt_Rec = e.Args.Length > 1 ? e.Args[1].ToString() : string.Empty;
            startup.Run();
        }
    }
}
