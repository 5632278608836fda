using System.Windows;
using SysLib;
using JalroTra;

namespace Pelmetro {
    public partial class App : System.Windows.Application {
        
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
            // Khoi tao bien client remoting object tu he thong.
            RemotingClient.InitClientRemoteObject<ISysObject>(ref StartupBase.SysObj);

            // ID Of Menu in SYS_Menu table
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "08.01.11";
            // Only "1" turns Xuat_he on. If the second argument is missing, its current value
            // stays.
            if (e.Args.Length > 1)
                GiaiHPT.Xuat_he = e.Args[1] == "1";

            // Run returns before the application shuts down.
            StartUp substartup = new StartUp();
            substartup.Run();

            // Shutdown
            App.Current.Shutdown();
        }
    }
}
