/*
 * Starts the application by connecting the shared system object and checking the registration
 * info. If the program is not marked as licensed, it stops there. Otherwise it takes the menu id
 * from the first command-line argument and hands control to StartUp.Run.
 */
using System.Data;
using System.Linq;
using System.Windows;

namespace SMFeedBack
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            DataTable dt = JalroTra.StartupBase.SysObj.GetRegInfo();
            // The license flag is the second column of the thirteenth row, compared
            // case-insensitively with "true".
            if (dt == null || !dt.Rows[12].ItemArray[1].ToString().ToLower().Equals("true"))
            {
                JalroTra.ExMessageBox.Show(-501, JalroTra.StartupBase.SysObj, "Chương trình chưa được cấp bản quyền sử dụng!", "Ledger Pro", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.11.01";

            StartUp su = new StartUp();
            su.Run();
        }
    }
}
