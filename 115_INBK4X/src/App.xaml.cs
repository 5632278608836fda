/*
 * Startup handler: connects the remoting client, picks the menu id, then runs the report startup.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace INBK4X
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument, when given, replaces the default menu id.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.04";
            StartUp c = new StartUp();
            c.Run();

        }
    }
}
