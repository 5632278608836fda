/*
 * Startup handler: fills the shared StartupBase.SysObj through the remoting client, picks a menu
 * id, and then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace Inkho
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp formFactory = new StartUp();
            // The first command-line argument is used if there is one; otherwise the built-in
            // default id.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.08.05";

            formFactory.Run();
        }
    }
}
