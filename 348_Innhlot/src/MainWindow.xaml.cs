/*
 * Connects the remote object into StartupBase.SysObj, then sets Menu_Id from the first
 * command-line argument or from a fixed default. It then runs StartUp and shuts the application
 * down once Run returns.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace Innhlot
{
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{

    void Application_Startup(object sender, StartupEventArgs e)
    {
        // KetNoi
        SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

        StartUp newStart = new StartUp();
        JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.08.13";
        newStart.Run();

        Current.Shutdown();
    }
}

}
