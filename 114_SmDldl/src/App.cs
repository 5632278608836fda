/*
 * Entry point that connects the shared system object, sets the menu id, then runs the startup
 * dialog.
 */
using System;
using System.Linq;
using SysLib;

namespace SmDldl
{
    internal class App : System.Windows.Application
    {

        [STAThread]
        private static void Main(string[] args)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = args.Count() > 0 ? args[0].ToString() : "01.03.21";
            App app = new App();
            StartUp obj = new StartUp();
            obj.Run();
            // Reached only when StartUp.Run returns early, because it otherwise exits the process.
            app.Run();
        }
    }
}
