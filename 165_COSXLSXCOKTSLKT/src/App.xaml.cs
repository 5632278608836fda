using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COSXLSX.COKTSLKT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must connect before Run, which reads command info and options through SysObj.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);    // ket noi thong qua remote object
            // The first command-line argument is the menu id. Without one, the default "12.10.01"
            // is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "12.10.01"); //Lan luot truyen tham so vao cho startup

            // khởi động chương trình
            StartUp _startUp = new StartUp();
            _startUp.Run();
        }
    }
}
