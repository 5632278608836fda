/*
 * Initializes the shared SysObj through the remoting client, stores the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace FXBCCCTH2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            StartUp myStartUp = new StartUp();
            // The menu id is assigned before Run is called.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.03.23";
            myStartUp.Run();
        }
    }
}
