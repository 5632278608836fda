/*
 * Starts the application: connects the shared system object through remoting, reads option
 * M_MA_NT0 into Ma_nt0, takes the menu id from the first command-line argument (default
 * "10.60.07"), then runs StartUp.
 */
using SysLib;

namespace Covvso1
{
    using System;
    using System.Linq;
    using System.Windows;
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string Ma_nt0 = "VND";
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            Ma_nt0 = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.60.07";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
