using JalroTra;

namespace TNCNTK1_TT80_2
{
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first argument picks the menu entry, otherwise the default.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0] : "60.04.40";
            new StartUp().Run();
            // Only a standalone process shuts down here; the ZalnoVel host keeps running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                Shutdown();
            }
        }
    }
}
