/*
 * Sets up the remote client object in the shared SysObj, chooses the menu id, then runs StartUp.
 */
using System.Linq;
using System.Windows;

namespace FAPLTS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            StartUp StartUp1 = new StartUp();

            // The first command-line argument, when present, replaces the built-in default menu
            // id.
            if (e.Args.Count() > 0) DalnoLio.StartupBase.Menu_Id = e.Args[0].ToString();
            else DalnoLio.StartupBase.Menu_Id = "20.09.07";

            StartUp1.Run();
        }
    }
}
