/*
 * Connects StartupBase.SysObj through the remoting client and takes the first command-line
 * argument as Menu_Id, or a fixed default when there is none. It then runs the lot browser and
 * shuts the application down once Run returns.
 */
namespace Inlot
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;
    using JalroTra;

    public partial class App 
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {   
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startUp = new StartUp();
            StartupBase.Menu_Id = e.Args.Count<string>() > 0 ? e.Args[0].ToString() : "08.08.12";
            startUp.Run();
            Application.Current.Shutdown();
        }

    }
}
