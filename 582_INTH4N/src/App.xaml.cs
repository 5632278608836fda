/*
 * Starts the program: connects the shared system object, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using JalroTra;

namespace INTH4N
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // Must run before any form is built, because FrmFilter reads StartupBase.SysObj in its
            // constructor.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp formRun = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.26";

            formRun.Run();
        }
    }
}
