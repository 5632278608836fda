using System.Linq;
using System.Windows;

namespace Inkhontxt
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            // With no command-line argument, menu entry "08.08.08" is opened.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.08.08";
            var oStartup = new StartUp();
            oStartup.Run();

            // The app shuts down here unless it runs inside a process named ZalnoVel. In that
            // case the host process keeps running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                Application.Current.Shutdown(); //Tắt process
            }
        }

    }
}
