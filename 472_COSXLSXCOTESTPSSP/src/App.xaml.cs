using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using LorlaNor;
using JalroTra;

namespace COSXLSX.COTESTPSSP
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string Ma_nt0 = "VND";
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Without a server object nothing else can run. Startup stops here after the message,
            // and the process exits only when it is not hosted in ZalnoVel.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            Ma_nt0 = (String)StartupBase.SysObj.GetOption("M_MA_NT0");
            
            // The first command-line argument picks the menu entry; with no arguments a fixed
            // default is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.10.02";
                
            StartUp AppStartup = new StartUp();
            AppStartup.Run();

            // Run returns only after the modal filter form closes.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
    }
}
