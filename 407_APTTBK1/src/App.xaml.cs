/*
 * Attaches the remoting client to StartupBase.SysObj, sets Menu_Id from the first command-line
 * argument or a fixed default when none is given, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;


namespace APTTBK1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.04.69";
            StartUp start = new StartUp();
            start.Run();
        }
    }
}
