/*
 * Initializes the shared remote system object, takes the menu id from the first command-line
 * argument or a fixed fallback, and runs the StartUp workflow.
 */
using System.Linq;

namespace GLSO2COL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(
  
            ref DalnoLio.StartupBase.SysObj);

            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.04.66" ;
         System.Diagnostics.Debug.WriteLine(DalnoLio.StartupBase.Menu_Id);
            StartUp Act = new StartUp();
            Act.Run();
        }
    }
}
