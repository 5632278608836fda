/*
 * Starts the program: it initialises the remoting client into StartupBase.SysObj, takes Menu_Id
 * from the first command-line argument or a fixed default, runs StartUp and then shuts down.
 */
using JalroTra;
using System.Linq;


namespace GLTHUETK1TT80
{
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.03";

            new StartUp().Run();
            Shutdown();
        }
    }
}
