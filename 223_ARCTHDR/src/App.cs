/*
 * Connects to the server's remote system object and stops the app with a message if that fails.
 * Otherwise it applies the server's culture to the current thread and reads the menu id and edited
 * record from the command line. It then runs the voucher startup.
 */
using JalroTra;
using System;
using System.Linq;
using System.Windows;

namespace ARCTHDR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The call fills StartupBase.SysObj through the ref argument, so a null afterwards is
            // treated as a failed connection.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj != null)
                System.Threading.Thread.CurrentThread.CurrentCulture = StartupBase.SysObj.SysCultureInfo;
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }
            SmVoucherLib.StartUpTrans obj = new StartUp();
            
            // With no arguments the default menu id is used; a second argument, if given, becomes
            // the record being edited, otherwise empty.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.18";
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            obj.Run();
        }
    }
}
