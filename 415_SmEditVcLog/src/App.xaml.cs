using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace SmEditVcLog
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The server connection is set up before the menu code is read and the main window runs.
        /// Without an argument, a fixed menu code is used.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Khởi tạo kết nối đến đối tượng phía server
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Lấy mã chương trình 
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : @"01.03.22";

            StartUp frMain = new StartUp();
            frMain.Run();
        }
    }
}
