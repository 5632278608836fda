using System;
using System.Linq;
using System.Windows;

namespace COVVTH2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // If the shared system object stays null, a message is shown and the application
            // ends.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            if (JalroTra.StartupBase.SysObj == null) {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            StartUp st = new StartUp();
            // The first command-line argument selects the menu; "10.15.15" is used otherwise.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.15";
            st.Run();
        }
    }
}
