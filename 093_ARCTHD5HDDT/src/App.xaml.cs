/*
 * Connects the remote system object at startup and applies its culture to the current thread. If
 * the object is null, it shows a connection error and shuts down. Otherwise it stores the first
 * and second command-line arguments as the menu id and Editing_Stt_Rec, then calls Run on a new
 * StartUp.
 */
#pragma warning disable 1591

using System.Linq;

namespace ARCTHD5_HDDT
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj != null)
                System.Threading.Thread.CurrentThread.CurrentCulture = JalroTra.StartupBase.SysObj.SysCultureInfo;

            if (JalroTra.StartupBase.SysObj == null)
            {
                System.Windows.MessageBox.Show("Can not connect to server. " +
                   "Please login again", "Connection Error",
                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            StartUp app = new StartUp();

            // Gan chi tiet menu id
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.27";
            // Without a second argument, Editing_Stt_Rec is empty.
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;

            app.Run();
        }
    }
}
