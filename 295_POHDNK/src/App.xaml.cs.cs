using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace POHDNK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Sets up the shared remote system object before StartUp is built and run.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp objStartup = new StartUp();
            // The first argument is the menu code. Without arguments the fixed default code is
            // used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.01.46";
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : "";//Nếu mở form từ menu nghiệp quản lý công việc thì sẽ nhận được số chứng từ cần nạp.
            objStartup.Run();
        }
    }
}
