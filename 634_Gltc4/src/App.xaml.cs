using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace Gltc4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Khởi tạo remoting đến Server
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // With no command-line argument, the default menu id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.10";
            new Gltc4.StartUp().Run();

            // When not hosted in ZalnoVel, the application closes once the browse window returns.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) this.Shutdown(0);
        }
    }
}
