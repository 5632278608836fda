/*
 * Startup handler that initializes the shared remote system object, takes the menu id from the
 * first command-line argument (or a fixed default), then runs the StartUp window.
 */
using System.Linq;
using System.Windows;

namespace Jalveno
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            var app = new StartUp();
            if (e.Args.Count()>0)
                JalroTra.StartupBase.Menu_Id = e.Args[0].ToString();
            else JalroTra.StartupBase.Menu_Id= "04.30.16";
            app.Run();
        }
    }
}
