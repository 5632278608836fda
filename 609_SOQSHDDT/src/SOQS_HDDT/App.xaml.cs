using System;
using System.Linq;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using StartupEventArgs = System.Windows.StartupEventArgs;

namespace SOQS_HDDT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj is filled through the ref argument. A null result means no server connection;
            // the warning is shown and the application ends.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error",
                   System.Windows.MessageBoxButton.OK,
                   System.Windows.MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            // The first command-line argument, if given, selects the menu id. Otherwise the fixed
            // default is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.27";

            StartUp callingForm = new StartUp();
            callingForm.Run();

            // When hosted in a process named ZalnoVel the application keeps running after the
            // form closes.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Current.Shutdown();
        }
    }
}
