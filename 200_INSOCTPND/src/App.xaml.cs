using System.Windows;
using JalroTra;
using SysLib;

namespace INSOCTPND
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// "1" when the voucher is opened by the stock-count difference job (third argument CLKK,
        /// as the price-difference job passes CLGIA to its vouchers); the window then reports back
        /// through SysObj.SetState("IS_CAL_FROM_CL_KK", 2) and closes after a delete.
        /// </summary>
        public static string IS_CAL_FROM_CL_KK = "0";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            // The first argument picks the menu command, the second names one voucher to open.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0] : string.Empty;
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Length > 1 ? e.Args[1] : string.Empty;
            if (e.Args.Length > 2 && e.Args[2].Trim().ToUpper() == "CLKK")
                IS_CAL_FROM_CL_KK = "1";

            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
