/*
 * Startup connects the remoting client into the shared StartupBase.SysObj, sets the menu id and
 * runs StartUp, showing any exception's message.
 */
using System.Windows;
using System.Linq;
using StartupBase = JalroTra.StartupBase;

namespace GLTHUECT30
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                StartUp startup = new StartUp();
                // The first command-line argument is the menu id; with no arguments a fixed
                // default is used.
                StartupBase.Menu_Id = (e.Args.Count<string>() > 0 ? e.Args[0].ToString() : "35.01.20");
                startup.Run();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}
	}
}
