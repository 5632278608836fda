/*
 * Reads the first command-line argument to choose the menu id and whether a completion message is
 * shown, runs StartUp, then shuts down unless hosted.
 */
using System.Diagnostics;
using System.Linq;
using JalroTra;
using SysLib;
using Process = System.Diagnostics.Process;

namespace SmBackup
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // The shared StartupBase.SysObj is passed by reference, so this call can assign it
            // before any menu id is chosen.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            if (e.Args.Count() == 0)
            {
                StartupBase.Menu_Id = "01.03.02";
            } else {
                string args = e.Args[0].ToString().Trim();
                // An argument with a dot, such as "01.03.02", becomes the menu id. Any other
                // argument keeps the default id, and one starting with "/H" also hides the
                // completion message.
                if (args.Contains("."))
                    StartupBase.Menu_Id = args;
                else
                {
                    StartupBase.Menu_Id = "01.03.02";
                    if(args.StartsWith("/H"))
                        StartUp.ShowCompleteMessage = false;
                }
            }

            // The shutdown check below runs only after Run returns.
            var sup = new StartUp();
            sup.Run();
            // Inside the ZalnoVel host the application stays open; under any other process name
            // it closes after the backup.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown();
        }
    }
}
