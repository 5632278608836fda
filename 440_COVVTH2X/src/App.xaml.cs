/*
 * Connects to the server's remote system object and stops the application if that fails; otherwise
 * it sets the menu id from the command line and runs the start-up routine.
 */
using System.Linq;
using System.Windows;

namespace COVVTH2X
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj is filled through the ref parameter, so a null value after the call means no
            // connection, and the app shuts down before any form opens.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (JalroTra.StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }
            StartUp Proses = new StartUp();
            // With no command-line argument the menu id falls back to 10.15.16.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.16";
            Proses.Run();
        }
    }
}
