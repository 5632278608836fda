/*
 * Connects the remoting client into the shared system object, takes the menu id from the first
 * argument or a built-in default, runs StartUp, and shuts down once it returns.
 */
using System.Windows;
using SmErrorLib;
namespace Glthuetk2TT28
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "35.01.28";
            var objStartUp = new StartUp();
            objStartUp.Run();
            Shutdown();
        }
    }
}
