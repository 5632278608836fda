/*
 * Initializes the remote system object, takes the menu id from the first startup argument or a
 * fixed default, runs the report, then shuts down.
 */
using DalnoLio;
using System.Windows;
using SysLib;
using System.Linq;

namespace Eldelor1_2dvt
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.46";
            StartUp objReport = new StartUp();
            objReport.Run();
            Shutdown();
        }
    }
}
