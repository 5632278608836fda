using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Tncnkdk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// When the server object could not be created the user gets a warning and the application
        /// ends.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            var startUp = new StartUp();
            // The first argument selects the menu id, with a fixed default when none is given. The
            // second is the record key of the voucher to open for editing, empty when absent.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.01.10";
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            startUp.Run();
        }
    }
}
