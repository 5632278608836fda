/*
 * Connects the shared remoting object, takes the menu id from the first command-line argument or a
 * fixed default, then runs the StartUp form.
 */
using System.Linq;

namespace COLSXBCPBNVL2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
          private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.03.31";
            StartUp frm = new StartUp();
            frm.Run();
        }
    }
}
