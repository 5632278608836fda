/*
 * Connects the shared system object, picks the menu id, runs the StartUp flow, then shuts the
 * application down.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace TncnTinh
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument, if any, overrides the fixed default id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.01.15";

            var objStart = new StartUp();
            objStart.Run();
            Shutdown();
        }
    }
}
