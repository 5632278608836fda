/*
 * Starts the program: fills StartupBase.SysObj through the remoting client, takes Menu_Id from the
 * first command-line argument or else the fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;

namespace SmDelMultiVc
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.30.10";
            var run = new StartUp();
            run.Run();
        }
    }
}
