/*
 * Connects the shared remote object, sets the menu id, runs the startup flow, then shuts the
 * application down.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Glbtpb;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
        // Without arguments, a fixed default menu id is used.
        StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.01.40";
        new StartUp().Run();
        Current.Shutdown();
    }
}
