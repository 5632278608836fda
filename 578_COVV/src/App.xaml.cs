using System.Linq;

namespace COVV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Remoting is initialised first, so that SysObj is set before StartUp runs.
        /// </summary>
        void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // Start remoting process
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            // Start the application
            var startup_ = new StartUp();
            // Without a command-line argument, the fixed default menu id is used.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.01";
            startup_.Run();
        }
    }
}
