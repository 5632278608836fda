#region

using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;
using SmVoucherLib;

#endregion

namespace SOCTPN4
{
    /// <summary>
    ///   Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj is filled by reference. When it stays null, a message is shown and the app
            // ends.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            var Su = new StartUp();

            // Menu_Id lấy từ tham số dòng lệnh, mặc định khi chạy trực tiếp
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.25";

            // Editing_Stt_Rec lấy từ tham số dòng lệnh khi sửa chứng từ
            StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : String.Empty;
            // Menu_Id and Editing_Stt_Rec are set before Run so that both are in place when it
            // starts.
            Su.Run();
        }
    }
}
