using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows;

namespace COXLLKNVL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }
            // Without a command-line argument the fixed default menu id is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.14";
            var startUp = new StartUp();
            startUp.Run();

            // Outside the host process named ZalnoVel the app ends after the screen closes;
            // inside the host it keeps running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
    }
}
