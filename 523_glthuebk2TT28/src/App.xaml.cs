/*
 * At startup, connects the shared remote system object and takes the menu id from the first
 * command-line argument, or a fixed default when there is none. It then runs the report's StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
namespace glthuebk2TT28
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.04";
            StartUp loginStartUp = new StartUp();
            loginStartUp.Run();
        }

    }
}
