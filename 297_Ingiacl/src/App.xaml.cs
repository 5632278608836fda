/*
 * Starts the program by connecting the remoting client into the shared StartupBase.SysObj, taking
 * the menu id from the first command-line argument or a fixed default, and then running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;
using SysLib;
using Ingiacl;

namespace Ingiacl
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp alias = new StartUp();

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.06.10";
            alias.Run();
            this.Shutdown();
        }
    }
}
