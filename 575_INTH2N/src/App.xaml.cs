/*
 * Starts the program: it sets up the remoting client object, takes the menu id from the first
 * command-line argument or a fixed default, and then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace INTH2N
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp setNameSpace = new StartUp();
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "08.02.06");
            setNameSpace.Run();
        }
    }
}
