/*
 * Connects the shared system object, takes the menu id from the first argument or a default, runs
 * the startup object, then exits.
 */
using System.Linq;
using JalroTra;

namespace FABPTS
{
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var obj = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.09.15";
            obj.Run();
            Shutdown();
        }
    }
}
