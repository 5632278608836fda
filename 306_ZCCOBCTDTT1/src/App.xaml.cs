/*
 * On startup, connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using SysLib;

namespace ZCCOBCTDTT1
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.24";
            StartUp x = new StartUp();
            x.Run();
        }

    }
}
