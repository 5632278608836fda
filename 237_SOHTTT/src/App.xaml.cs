using System;
using System.Linq;
using System.Windows;

namespace SOHTTT
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Without a server object the application ends after the message.
            if (JalroTra.StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }
            // Without a command-line argument the menu id falls back to a fixed default.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.26";
            new StartUp().Run();
            // Outside a process named ZalnoVel, the application shuts down once StartUp has run.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
    }
}
