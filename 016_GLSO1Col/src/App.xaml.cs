/*
 * Connects the remote client object into StartupBase.SysObj, sets the menu id, then runs StartUp.
 */
using System.Linq;
using System.Windows;

namespace GLSO1Col
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            StartUp oMain = new StartUp();
            // The first command-line argument is the menu id; without arguments a fixed default is
            // used.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.02.05";

            oMain.Run();
        }
    }
}
